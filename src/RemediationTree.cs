/*
 * Runs a remediation tree supplied as JSON: ExecuteAsync parses InputTree, checks the root, walks
 * the tree from it, and writes the updated tree to ExecutedTree with a status name in TreeStatus.
 * The walk executes each client-side node that has not run yet through the agent's skill plugin.
 * It records that node's inputs and outputs in globalIO under its Id, then evaluates the node's
 * JsonLogic TraverseCondition against those outputs to pick the child to descend into. An approval
 * gate, an executed leaf or a null next node stops the walk. globalIO is filled during the walk
 * and never cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Plugin.Skills;
using Torritix.Remediation.Engine.DataModels;
using Torritix.Remediation.Skills;
using JsonLogic.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace Torritix.Remediation.Engine
{
    public class RemediationTree : IRemediationTree
    {
        /// <summary>
        /// Root of the deserialized tree; traversal edits its nodes in place, so serializing
        /// localTree afterwards carries IsExecuted and Output back out.
        /// </summary>
        private Tree _tree;
        public ILog _log;
        private IAgent _agent;
        public string InputTree { get; set; }
        public string ExecutedTree { get; set; }
        public string TreeStatus { get; set; }
        /// <summary>
        /// Per-node fields keyed by node Id, written by ExecuteNodeAsync and by the resume path in
        /// TraverseTreeAsync and read by FindNextNodeToExecute. Entries are added with Add, so each
        /// node Id can be stored once per instance.
        /// </summary>
        public TreeData globalIO = new TreeData();
        public IEnumerable<ISkill> _skills;
        private ISkillExecution skillsExecution;

        /// <summary>
        /// Every dependency is optional and null-checked only for logging; with no agent, the first
        /// client node's skill call throws and the walk records Failed.
        /// </summary>
        public RemediationTree(IEnumerable<ISkill> skills = null,  // Passing skills available in agent framework,
                                                                   // so that they can be loaded into engine container
                                ILog log = null,
                                IAgent agent = null)
        {
          

            _log = log;
            _skills = skills;
            _agent = agent;
            _log?.Info("RemediationTree: Logs and skills are setup");
        }
        
        /// <summary>
        /// Precondition: InputTree holds a serialized ExecutionTreeDto. Traversal errors are caught
        /// inside TraverseTreeAsync and reported only through TreeStatus, so the exceptions this
        /// method wraps come from parsing, root validation or serialization; cancellation with the
        /// given token is rethrown unchanged.
        /// </summary>
        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                var methodName = nameof(ExecuteAsync);
                _log?.Info($"{nameof(RemediationTree)} {methodName}: Started executing the tree");
                _log?.Info($"{nameof(RemediationTree)} {methodName}: Tree json is: {this.InputTree}");
                // A null InputTree throws here, and an empty one yields null so the next line
                // throws; both end in the general catch below.
                ExecutionTreeDto localTree = JsonConvert.DeserializeObject<ExecutionTreeDto>(this.InputTree);
                _tree = localTree.ExecutionTree;

                if (!ValidateTree())
                {
                    _log?.Error($"{nameof(RemediationTree)} {methodName}: Tree validation failed");
                    this.TreeStatus = ExecutionStatus.InvalidTree.ToString();
                    // This exception is caught by the general catch below and wrapped again, so
                    // its message appears inside the outer message.
                    throw new Exception($"{nameof(RemediationTree)} {methodName}: Tree validation failed");
                }

                await this.TraverseTreeAsync(_tree, cancellationToken);
                localTree.ExecutionTree = _tree;
                // ExecutedTree is written even when the walk stopped early or failed, so it
                // records which nodes have IsExecuted set and their Outputs for a later
                // resubmission.
                this.ExecutedTree = JsonConvert.SerializeObject(localTree);
                _log?.Info($"{nameof(RemediationTree)} {methodName}: Updated tree json is: {this.ExecutedTree}");
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                _log?.Error($"{nameof(RemediationTree)}: Canceled tree execution.");
                throw;
            }
            catch (Exception ex)
            {
                var methodName = nameof(ExecuteAsync);
                _log?.Error($"{nameof(RemediationTree)} {methodName}: Exception occurred while executing the remediation tree: {ex.Message}");
                _log?.Verbose(ex.ToString());
                // Only the message is carried into the new exception; the full exception text is
                // logged at Verbose just above.
                throw new Exception($"{nameof(RemediationTree)} {methodName}: Exception occurred while executing the remediation tree: {ex.Message}");
            }
        }

        /// <summary>
        /// Checks only the root: it must exist, have a Node and pass IsFirstNodeRootNode. Other
        /// nodes are checked by ValidateNode as the walk reaches them, so nodes off the chosen path
        /// are never validated.
        /// </summary>
        private bool ValidateTree()
        {
            if (_tree == null)
            {
                return false;
            } else if (_tree.Node == null)
            {
                return false;
            } else if (!IsFirstNodeRootNode())
            {
                return false;
            }
            return true;
        }

        private bool IsFirstNodeRootNode()
        {
            // ParentId 0 counts as no parent; ValidateNode rejects Id 0, so 0 can never name a
            // real parent.
            if (_tree.IsRoot && (_tree.Node.ParentId == null || _tree.Node.ParentId == 0))
            {
                return true;
            }
            var methodName = nameof(IsFirstNodeRootNode);
            _log?.Error($"{nameof(RemediationTree)} {methodName}: First node in the tree is not root");
            return false;
        }

        /// <summary>
        /// Handles one subtree: validate the node, stop on a pending approval, run the node if due,
        /// then recurse into the child whose Id matches the traverse result. Non-cancel errors are
        /// swallowed here after TreeStatus is set, so a failure deep in the tree stops that branch
        /// and returns normally up every level.
        /// </summary>
        private async Task TraverseTreeAsync(Tree localTree, CancellationToken cancellationToken)
        {
            try
            {
                if (!ValidateNode(localTree.Node))
                {
                    var methodName = nameof(TraverseTreeAsync);
                    _log?.Error($"{nameof(RemediationTree)} {methodName}: Node validation failed. Node is: {JsonConvert.SerializeObject(localTree.Node)}");
                    this.TreeStatus = ExecutionStatus.InvalidTree.ToString();
                    throw new Exception($"{nameof(RemediationTree)} {methodName}: Node validation failed. Node is: {JsonConvert.SerializeObject(localTree.Node)}");
                }

                // Returns before execution and before choosing a child, leaving the node
                // unexecuted so a resubmitted tree with IsApproved set continues from here.
                if (localTree.Node.RequiresApproval && !localTree.Node.IsApproved)
                {
                    var methodName = nameof(TraverseTreeAsync);
                    _log?.Info($"{nameof(RemediationTree)} {methodName}: Node {localTree.Node.ExecutionUnit} requires approval to proceed. Node is: {JsonConvert.SerializeObject(localTree.Node)}");
                    this.TreeStatus = ExecutionStatus.RequiresApproval.ToString();
                    return;
                }

                string result = null;

                // Marks a node run in this call, so the resume block below does not add a second
                // globalIO entry for the same Id, which Dictionary.Add would reject.
                bool nodeExecutedNow = false;
                // Already executed nodes are not run again and resume from their stored Output.
                // The target test ignores case, so "client" also runs. Nodes with any other target
                // are not executed and, having no globalIO entry, end the walk as Complete when
                // they have children.
                if (!localTree.Node.IsExecuted && localTree.Node.ExecutionTarget.ToUpper().Equals("CLIENT"))
                {
                    result = await ExecuteNodeAsync(localTree.Node, cancellationToken);
                    // ExecuteNodeAsync serializes the skill outputs, so a null dictionary arrives
                    // as the string "null"; an empty one arrives as "{}" and counts as success.
                    if (string.IsNullOrEmpty(result) || result == "null")
                    {
                        var methodName = nameof(TraverseTreeAsync);
                        _log?.Error($"{nameof(RemediationTree)} {methodName}: Failed to execute node {localTree.Node.ExecutionUnit}. Node is: {JsonConvert.SerializeObject(localTree.Node)}");
                        this.TreeStatus = ExecutionStatus.Failed.ToString();
                        throw new Exception($"{nameof(RemediationTree)} {methodName}: Failed to execute node {localTree.Node.ExecutionUnit}. Node is: {JsonConvert.SerializeObject(localTree.Node)}");
                    }
                    else
                    {
                        localTree.Node.Output = result;
                        localTree.Node.IsExecuted = true;
                        _log?.Info($"{nameof(RemediationTree)} {nameof(ExecuteAsync)}: Node {localTree.Node.ExecutionUnit} executed.");

                        // A leaf just executed ends the whole run as Complete; a leaf executed in
                        // an earlier run instead falls through to the child loop.
                        if (localTree.IsLeaf)
                        {
                            _log?.Info($"{nameof(RemediationTree)} {nameof(ExecuteAsync)}: The remediation tree is completely executed");
                            this.TreeStatus = ExecutionStatus.Complete.ToString();
                            return;
                        }

                        nodeExecutedNow = true;
                    }
                }

                // A node executed in an earlier run gets its stored Output back as outputs, so a
                // resubmitted tree resumes below it. A node that has never run has no entry in
                // globalIO, so this returns null and the tree is marked Complete.
                if (localTree.Node.IsExecuted && !nodeExecutedNow && localTree.Node.Output != null)
                {
                    // Node.Output must be a JSON object; only output fields are restored, since
                    // FindNextNodeToExecute reads nothing else.
                    globalIO.inOuts.Add(localTree.Node.Id, JsonConvert.DeserializeObject<Dictionary<string, object>>(localTree.Node.Output)
                        .Select(output => new TreeDataField(InOrOut.Output, output.Key, output.Value)).ToList());
                }
                // Example: node 3 with Output {"exitCode":0} and condition
                // {"if":[{"==":[{"var":"3|exitCode"},0]},4,5]} yields "4", so only the child with
                // Id 4 is visited.
                string nextNodeId = FindNextNodeToExecute(localTree.Node.TraverseCondition, localTree.Node.Id);
                // With no children TreeStatus is never set here; Children must not be null or the
                // loop throws and the run ends as Failed below.
                foreach (var child in localTree.Children)
                {
                    if (nextNodeId == null)
                    {
                        _log?.Info($"{nameof(RemediationTree)} {nameof(ExecuteAsync)}: The remediation tree is completely executed");
                        this.TreeStatus = ExecutionStatus.Complete.ToString();
                        return;
                    }

                    // Children are matched by Id string, so every child whose Id matches is
                    // traversed and the others are skipped; if none match, the loop ends with
                    // TreeStatus unchanged.
                    if (child.Node.Id.ToString() == nextNodeId)
                    {
                        if (nodeExecutedNow)
                        {
                            var methodName = nameof(TraverseTreeAsync);
                            _log?.Info($"{nameof(RemediationTree)} {methodName}: Next node {localTree.Node.ExecutionUnit}. Node details {JsonConvert.SerializeObject(localTree.Node)}");
                        }
                        // Awaited in turn; a child's failure is handled inside its own call, so
                        // this loop then goes on through the remaining siblings.
                        await TraverseTreeAsync(child, cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                _log?.Error($"{nameof(RemediationTree)} {nameof(TraverseTreeAsync)}: Canceled tree traversal.");
                throw;
            }
            catch (Exception ex)
            {
                var methodName = nameof(TraverseTreeAsync);
                _log?.Error($"{nameof(RemediationTree)} {methodName}: Exception occurred while traversing the remediation tree: {ex.Message}");
                _log?.Verbose(ex.ToString());
                // A status set before the throw (InvalidTree, Failed) stays; any other error fails the run.
                this.TreeStatus ??= ExecutionStatus.Failed.ToString();
            }
        }

        /// <summary>
        /// A node passes when it has a Name, an ExecutionUnit and an Id of at least 1;
        /// ExecutionTarget, Input and TraverseCondition are not checked here.
        /// </summary>
        private bool ValidateNode(Node node)
        {
            if (node == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(node.Name) || string.IsNullOrEmpty(node.ExecutionUnit))
            {
                return false;
            }

            if (node.Id < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the string form of the JsonLogic result, or null when there is no condition, no
        /// stored fields for the node, or the rule yields null.
        /// </summary>
        private string FindNextNodeToExecute(string traverseCondition, int nodeId)
        {
            this.globalIO.inOuts.TryGetValue(nodeId, out List<TreeDataField> currentNodeIO);

            if (String.IsNullOrEmpty(traverseCondition))
            {
                return null;
            }

            if (currentNodeIO == null || currentNodeIO.Count == 0)
            {
                return null;
            }

            var rule = JObject.Parse(traverseCondition);
            // Variables are named "<nodeId>|<key>", so a rule sees only this node's outputs; input
            // fields are filtered out below.
            IDictionary<string, object?> currentOutputs = new ExpandoObject();
            foreach (var result in currentNodeIO)
            {
                if (result.InputOrOutput == InOrOut.Output)
                    currentOutputs.Add(nodeId + "|" + result.Key, result.Value);
            }

            JsonLogicEvaluator evaluator = new JsonLogicEvaluator(EvaluateOperators.Default);
            object? retValue = evaluator.Apply(rule, currentOutputs);
            if (retValue == null)
            {
                // Setting it to null clearly identifies the tree is completed execution.
                return null;
            }
            else
            {
                return retValue.ToString();
            }
        }

        /// <summary>
        /// Parses Input, which must be a JSON object, into skill inputs, runs the skill
        /// synchronously, and stores inputs plus outputs in globalIO under the node Id before
        /// returning the outputs as JSON. A throw in parsing, in the skill or in the Add is
        /// rewrapped, so TraverseTreeAsync receives an exception rather than a "null" result.
        /// </summary>
        private async Task<string> ExecuteNodeAsync(Node node, CancellationToken cancellationToken)
        {
            Dictionary<string, object?> skillOutputs = new Dictionary<string, object?>();
            try
            {
                List<TreeDataField> currentIO = new List<TreeDataField>();
                Dictionary<string, object> skillInputs = JsonConvert.DeserializeObject<Dictionary<string, object>>(node.Input);
                foreach (var input in skillInputs)
                {
                    currentIO.Add(new TreeDataField(InOrOut.Input, input.Key, input.Value));
                }

                skillOutputs = ExecuteSkill(node.ExecutionUnit, skillInputs,cancellationToken);    
                if (skillOutputs != null && skillOutputs.Count > 0)
                {
                    foreach (var output in skillOutputs)
                    {
                        currentIO.Add(new TreeDataField(InOrOut.Output, output.Key, output.Value));
                    }
                }
                // Stored even when the skill returned no outputs; the traverse rule is then
                // evaluated with no variables.
                globalIO.inOuts.Add(node.Id, currentIO);
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                _log?.Error($"{nameof(RemediationTree)} {nameof(ExecuteNodeAsync)}: Canceled node execution.");
                throw;
            }
            catch (Exception ex)
            {
                var methodName = nameof(TraverseTreeAsync);
                _log?.Error($"{nameof(RemediationTree)} {methodName}: Exception occurred while executing a remediation tree node: {ex.Message}");
                _log?.Verbose(ex.ToString());
                throw new Exception($"{nameof(RemediationTree)} {methodName}: Exception occurred while executing a remediation tree node: {ex.Message}");
            }
            // A null dictionary from the skill serializes to "null", which the caller treats as
            // failure.
            return JsonConvert.SerializeObject(skillOutputs);
        }

        /// <summary>
        /// Looks up the agent's ISkillExecution plugin on every call and blocks on its async
        /// result. GetAwaiter().GetResult() rethrows the original exception rather than an
        /// AggregateException, so the cancellation filter below can match it; other exceptions pass
        /// straight out to ExecuteNodeAsync.
        /// </summary>
        private Dictionary<string, object> ExecuteSkill(string skillName, Dictionary<string, object> input, CancellationToken cancellationToken)
        {
            try
            {
                return ((ISkillExecution) _agent.FindPluginByType(typeof(ISkillExecution))).ExecuteSkillAsync(skillName, input, cancellationToken).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                _log?.Error($"{nameof(RemediationTree)} {nameof(ExecuteSkill)}: Canceled skill execution.");
                throw;
            }
        }
    }
}
