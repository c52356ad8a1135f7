/*
 * Plain settable record holding a measure name with a table name, column name and summarization
 * type; it has no behavior of its own.
 */
namespace Ixvatro.Vivid.InMemory
{
    public class ImplicitMeasureData
    {
        public string MeasureName
        {
            get; set;
        }

        public string ColumnName
        {
            get; set;
        }

        public string TableName
        {
            get; set;
        }

        public string SummarizationType
        {
            get;
            set;
        }
    }
}
