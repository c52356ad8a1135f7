/*
 * Lists the operations a tuple can perform: assignment variants, set loading, row and index
 * access, set merging, Phi, and stores into destinations, measures, scripts, attributes and table
 * columns.
 */
namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    /// <summary>
    /// Defines the list of opcodes, this will be part of the definition of the tuple as it represents the operation that will be performed using the sources to create the target. 
    /// </summary>
    public enum Opcode
    {
        AssignNew,
        AssignReplace,
        AssignRemap,
        LoadSetFromSelectQuery,
        RowFromSet,
        IndexIntoSet,
        StoreIntoDestination,
        MergeSetIntoSet,
        /// <summary>
        /// Phi is the opcode of the operation that merges definitions at block entry.
        /// </summary>
        Phi,
        StoreAggregateColumnIntoMeasure,
        StoreExpressionIntoMeasure,
        StoreCommandIntoMdxScript,
        StoreIntoAttribute,
        StoreExpressionIntoTableColumn
    }
}
