/*
 * Carries the data type name of a cube field and a minimum and maximum for each kind of value:
 * dates, integers, floating-point numbers and a textual pair held as longs. It is a plain holder
 * with no change notification and no logic, and every pair is stored as given.
 */
using System;

namespace Ixvatro.Vivid.DataContracts
{
    /// <summary>
    /// An object that represents a cube field's type description state.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class FieldTypeDescriptor
    {
        /// <summary>
        /// Free text; nothing here ties it to which of the range pairs is filled.
        /// </summary>
        private string typeOfData;
        /// <summary>
        /// Unset dates stay DateTime.MinValue and unset numbers stay 0, so an unfilled range reads
        /// as a real value rather than as missing.
        /// </summary>
        private DateTime temporalMinimum;
        private DateTime temporalMaximum;
        private long integralMinimum;
        private long integralMaximum;
        private double floatingPointMinimum;
        private double floatingPointMaximum;
        /// <summary>
        /// The textual bounds use long, like the integral pair, not string.
        /// </summary>
        private long textualMinimum;
        private long textualMaximum;

        /// <summary>
        /// Nothing checks that a minimum does not exceed its maximum.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string TypeOfData
        {
            get { return typeOfData; }
            set { typeOfData = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime TemporalMinimum
        {
            get { return temporalMinimum; }
            set { temporalMinimum = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime TemporalMaximum
        {
            get { return temporalMaximum; }
            set { temporalMaximum = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public long IntegralMinimum
        {
            get { return integralMinimum; }
            set { integralMinimum = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public long IntegralMaximum
        {
            get { return integralMaximum; }
            set { integralMaximum = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public double FloatingPointMinimum
        {
            get { return floatingPointMinimum; }
            set { floatingPointMinimum = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public double FloatingPointMaximum
        {
            get { return floatingPointMaximum; }
            set { floatingPointMaximum = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public long TextualMinimum
        {
            get { return textualMinimum; }
            set { textualMinimum = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public long TextualMaximum
        {
            get { return textualMaximum; }
            set { textualMaximum = value; }
        }
    }
}
