/*
 * Keeps Items in step with the transformer-script list. The constructor subscribes
 * FrameworkSettings_CollectionPropertyChanged, which passes only TransformerBimlScripts changes on
 * to VulcanCompositeCollectionChanged. It also names the schema file the settings markup follows.
 */
namespace Ixvatro.Flow.FlowFramework.CoreModel.Framework
{
    using System.ComponentModel;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    
    /// <summary>
    /// Defines an instance of the Biml Root Item FrameworkSettings, which facilitates the defining of 
    /// a set of classes and properties suitable to manage a complete set of framework settings.
    /// </summary>
    public partial class FrameworkSettings
    {
        /// <summary>
        /// File name of the schema that describes framework settings markup.
        /// </summary>
        public const string SchemaFilePath = "FlowModel.xsd";

        /// <summary>
        /// Gets the list of all items in and under this root item.
        /// </summary>
        [Browsable(false)]
        public VulcanCollection<IFrameworkItem> Items { get; private set; }

        private void FrameworkSettings_CollectionPropertyChanged(object sender, VulcanCollectionPropertyChangedEventArgs e)
        {
            // Changes to other collection properties leave Items as it is.
            if (e.PropertyName == "TransformerBimlScripts")
            {
                VulcanNotifyPropertyChanged.VulcanCompositeCollectionChanged(this.Items, e);
            }
        }
    }
}
