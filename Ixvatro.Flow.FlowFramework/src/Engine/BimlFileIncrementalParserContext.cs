/*
 * Keeps a per-file snapshot for incremental reparsing: the file's template flag, its tier and an
 * MD5 digest of its text, plus sets of names of the files it references and the files that
 * reference it. Hash holds the digest from the last Update, so a later ComputeNewHash result that
 * differs from it means the text has changed since then.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class BimlFileIncrementalParserContext
    {
        public bool HasTemplate { get; set; }
        public int Tier { get; set; }
        public byte[] Hash { get; set; }
        public BimlFile BimlFile { get; private set; }
        public HashSet<string> ReferencedBimlFiles { get; private set; }
        public HashSet<string> ReferencingBimlFiles { get; private set; }

        public BimlFileIncrementalParserContext(BimlFile bimlFile)
        {
            BimlFile = bimlFile;
            ReferencedBimlFiles = new HashSet<string>();
            ReferencingBimlFiles = new HashSet<string>();
        }

        public void Update()
        {
            Update(ComputeNewHash());
        }

        /// <summary>
        /// Reads the template flag and tier from the file at call time, so the snapshot reflects
        /// its current state; passing in a digest that was already computed avoids hashing the text
        /// a second time.
        /// </summary>
        public void Update(byte[] hash)
        {
            this.HasTemplate = BimlFile.HasTemplate;
            this.Tier = BimlFile.Tier;
            this.Hash = hash;
        }

        /// <summary>
        /// The text is encoded as UTF-8 before hashing, so every character of it counts in the
        /// 16-byte digest.
        /// </summary>
        public byte[] ComputeNewHash()
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(BimlFile.Text));
            }
        }

        public HashSet<BimlFile> ComputeNewReferencedBimlFiles()
        {
            return new HashSet<BimlFile>();
        }
    }
}
