/*
 * The runnable side of a workflow: its phases, built from their plugins, and the flow vectors
 * that carry each phase's result to the next. ExecutePhaseWorkflowGraph runs the phases in an
 * order that respects the vectors, hands a phase without predecessors the input IR and any other
 * phase the results of its predecessors, and returns the results of the phases nothing follows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    public class PhaseWorkflow
    {
        private readonly List<string> _phaseOrder = new List<string>();
        private readonly Dictionary<string, IPhase> _phases = new Dictionary<string, IPhase>(StringComparer.Ordinal);
        private readonly List<KeyValuePair<string, string>> _flowVectors = new List<KeyValuePair<string, string>>();

        public PhaseWorkflow(string name, RunnableContext runnableContext)
        {
            Name = name;
            RunnableContext = runnableContext;
        }

        public string Name { get; private set; }

        public RunnableContext RunnableContext { get; private set; }

        /// <summary>
        /// Phases by their unique name in this workflow, in the order they were added.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IPhase>> Phases
        {
            get { return _phaseOrder.Select(name => new KeyValuePair<string, IPhase>(name, _phases[name])); }
        }

        /// <summary>
        /// Adds a phase under a name unique in this workflow; a repeated name is reported.
        /// </summary>
        public bool AddPhase(string uniqueName, IPhase phase)
        {
            if (_phases.ContainsKey(uniqueName))
            {
                RunnableContext.ValidationReporter.Report(Name, Severity.Error, Resources.ErrorAttemptedWorkflowDuplicateUniquePhaseName, uniqueName);
                return false;
            }

            _phases.Add(uniqueName, phase);
            _phaseOrder.Add(uniqueName);
            return true;
        }

        /// <summary>
        /// Makes sink receive source's result; unknown names, self loops and repeats are reported.
        /// </summary>
        public bool AddFlowVector(string sourcePhaseName, string sinkPhaseName)
        {
            var vector = new KeyValuePair<string, string>(sourcePhaseName, sinkPhaseName);
            string unknown = !_phases.ContainsKey(sourcePhaseName ?? string.Empty) ? sourcePhaseName : !_phases.ContainsKey(sinkPhaseName ?? string.Empty) ? sinkPhaseName : null;
            if (sourcePhaseName == null || sinkPhaseName == null || unknown != null)
            {
                RunnableContext.ValidationReporter.Report(Name, Severity.Error, Resources.ErrorInvalidWorkflowPhaseSpecifier, unknown);
                return false;
            }

            if (sourcePhaseName == sinkPhaseName)
            {
                RunnableContext.ValidationReporter.Report(Name, Severity.Error, Resources.ErrorAttemptedWorkflowSelfLoop);
                return false;
            }

            if (_flowVectors.Contains(vector))
            {
                RunnableContext.ValidationReporter.Report(Name, Severity.Error, Resources.ErrorAttemptedWorkflowDuplicateIRFlowVector, sourcePhaseName + " -> " + sinkPhaseName);
                return false;
            }

            _flowVectors.Add(vector);
            return true;
        }

        /// <summary>
        /// Runs the phases on inputIR. A cycle, a phase given an IR of the wrong type and a phase
        /// that yields nothing are reported and end the run with no results.
        /// </summary>
        public IEnumerable<IIR> ExecutePhaseWorkflowGraph(IIR inputIR)
        {
            List<string> order = GetExecutionOrder();
            if (order == null)
            {
                RunnableContext.ValidationReporter.Report(Name, Severity.Error, Resources.ErrorWorkflowCycleDetected);
                return new IIR[0];
            }

            var results = new Dictionary<string, IIR>(StringComparer.Ordinal);
            foreach (string phaseName in order)
            {
                IPhase phase = _phases[phaseName];
                var predecessors = _flowVectors.Where(vector => vector.Value == phaseName).Select(vector => results[vector.Key]).ToList();
                var inputs = predecessors.Count == 0 ? new List<IIR> { inputIR } : predecessors;
                IIR wrongInput = inputs.FirstOrDefault(ir => ir != null && phase.InputIRType != null && !phase.InputIRType.IsInstanceOfType(ir));
                if (wrongInput != null)
                {
                    RunnableContext.ValidationReporter.Report(Name, Severity.Error, Resources.ErrorPhaseWorkflowIncorrectInputIRType, wrongInput.GetType().Name, phase.InputIRType.Name);
                    return new IIR[0];
                }

                IIR result = inputs.Count == 1 ? phase.Execute(inputs[0]) : phase.Execute(new Collection<IIR>(inputs));
                if (result == null)
                {
                    return new IIR[0];
                }

                results[phaseName] = result;
            }

            return order.Where(phaseName => _flowVectors.All(vector => vector.Key != phaseName)).Select(phaseName => results[phaseName]).ToList();
        }

        /// <summary>
        /// Phases ordered so each comes after its predecessors, ties kept in adding order; null when
        /// the vectors form a cycle.
        /// </summary>
        private List<string> GetExecutionOrder()
        {
            var order = new List<string>();
            var remaining = new List<string>(_phaseOrder);
            while (remaining.Count > 0)
            {
                string next = remaining.FirstOrDefault(phaseName => _flowVectors.Where(vector => vector.Value == phaseName).All(vector => order.Contains(vector.Key)));
                if (next == null)
                {
                    return null;
                }

                order.Add(next);
                remaining.Remove(next);
            }

            return order;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1} phases)", Name, _phases.Count);
        }
    }
}
