using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Plugin.Skills;
using Torritix.Remediation.Engine.DataModels;
using Torritix.Remediation.Skills;
using Xunit;

namespace Torritix.Remediation.Engine.Tests
{
    public class RemediationTreeTests
    {
        private class NullSkillExecution : ISkillExecution
        {
            public Task<Dictionary<string, object>> ExecuteSkillAsync(string skillName, Dictionary<string, object> input, CancellationToken cancellationToken)
            {
                return Task.FromResult<Dictionary<string, object>>(null);
            }
        }

        private static IRemediationTree Engine(ISkillExecution skillExecution, ILog log = null, IEnumerable<ISkill> skills = null)
        {
            var nested = RemediationEngineContainer.GetContainer().GetNestedContainer();
            nested.Inject<IAgent>(new StandInAgent(skillExecution));
            nested.Inject(log ?? new StandardErrorLog());
            nested.Inject(skills ?? new List<ISkill>());
            return nested.GetInstance<IRemediationTree>();
        }

        private static Tree Leaf(int id, string target = "CLIENT")
        {
            return new Tree
            {
                IsLeaf = true,
                Node = new Node { Id = id, ParentId = 1, Name = "Step " + id, ExecutionUnit = "Skill" + id, ExecutionTarget = target, Input = "{\"step\": " + id + "}" },
                Children = new List<Tree>()
            };
        }

        // A root that outputs {"pick": pick} and follows the child whose id is its "pick" output.
        private static Tree RootPicking(int pick, params Tree[] children)
        {
            return new Tree
            {
                IsRoot = true,
                Node = new Node { Id = 1, Name = "Root", ExecutionUnit = "Pick", ExecutionTarget = "client", Input = "{\"pick\": " + pick + "}", TraverseCondition = "{\"var\": \"1|pick\"}" },
                Children = children.ToList()
            };
        }

        private static string Json(Tree tree)
        {
            return JsonConvert.SerializeObject(new ExecutionTreeDto { Id = 9, ExecutionTree = tree });
        }

        private static async Task<Tree> Run(IRemediationTree engine, Tree tree)
        {
            engine.InputTree = Json(tree);
            await engine.ExecuteAsync(CancellationToken.None);
            return JsonConvert.DeserializeObject<ExecutionTreeDto>(engine.ExecutedTree).ExecutionTree;
        }

        [Fact]
        public void ContainerGivesNewTreeHoldingTheInjectedLogAndSkills()
        {
            var log = new StandardErrorLog();
            var skills = new List<ISkill>();

            var engine = Engine(new EchoSkillExecution(), log, skills);

            var tree = Assert.IsType<RemediationTree>(engine);
            Assert.Same(log, tree._log);
            Assert.Same(skills, tree._skills);
            Assert.NotSame(engine, Engine(new EchoSkillExecution()));
        }

        [Fact]
        public async Task RunFollowsTheChildTheRuleChooses()
        {
            var engine = Engine(new EchoSkillExecution());

            var executed = await Run(engine, RootPicking(3, Leaf(2), Leaf(3)));

            Assert.Equal("Complete", engine.TreeStatus);
            Assert.True(executed.Node.IsExecuted);
            Assert.Equal("{\"pick\":3}", executed.Node.Output);
            Assert.False(executed.Children[0].Node.IsExecuted);
            Assert.Null(executed.Children[0].Node.Output);
            Assert.True(executed.Children[1].Node.IsExecuted);
            Assert.Equal("{\"step\":3}", executed.Children[1].Node.Output);
        }

        [Fact]
        public async Task NodeOfAnotherTargetIsNotRunAndEndsTheRun()
        {
            var tree = RootPicking(2, Leaf(2));
            tree.Node.ExecutionTarget = "SERVER";
            var engine = Engine(new EchoSkillExecution());

            var executed = await Run(engine, tree);

            Assert.Equal("Complete", engine.TreeStatus);
            Assert.False(executed.Node.IsExecuted);
            Assert.Null(executed.Node.Output);
            Assert.False(executed.Children[0].Node.IsExecuted);
        }

        [Fact]
        public async Task FirstNodeNotRootThrowsAsInvalidTree()
        {
            var tree = RootPicking(2, Leaf(2));
            tree.IsRoot = false;
            var engine = Engine(new EchoSkillExecution());
            engine.InputTree = Json(tree);

            await Assert.ThrowsAsync<Exception>(() => engine.ExecuteAsync(CancellationToken.None));

            Assert.Equal("InvalidTree", engine.TreeStatus);
        }

        [Theory]
        [InlineData("", 2)]
        [InlineData("Step", 0)]
        public async Task InvalidNodeEndsTheRunAsInvalidTree(string name, int id)
        {
            var leaf = Leaf(2);
            leaf.Node.Name = name;
            leaf.Node.Id = id;
            var engine = Engine(new EchoSkillExecution());

            var executed = await Run(engine, RootPicking(id, leaf));

            Assert.Equal("InvalidTree", engine.TreeStatus);
            Assert.False(executed.Children[0].Node.IsExecuted);
        }

        [Fact]
        public async Task SkillReturningNullOrANodeErrorFailsTheRun()
        {
            var engine = Engine(new NullSkillExecution());

            var executed = await Run(engine, RootPicking(2, Leaf(2)));

            Assert.Equal("Failed", engine.TreeStatus);
            Assert.False(executed.Node.IsExecuted);

            var tree = RootPicking(2, Leaf(2));
            tree.Node.Input = null;
            var erring = Engine(new EchoSkillExecution());

            executed = await Run(erring, tree);

            Assert.Equal("Failed", erring.TreeStatus);
            Assert.False(executed.Node.IsExecuted);
        }

        [Fact]
        public async Task RunStopsForApprovalAndResumesThereOnceApproved()
        {
            var leaf = Leaf(3);
            leaf.Node.RequiresApproval = true;
            var engine = Engine(new EchoSkillExecution());

            var executed = await Run(engine, RootPicking(3, Leaf(2), leaf));

            Assert.Equal("RequiresApproval", engine.TreeStatus);
            Assert.True(executed.Node.IsExecuted);
            Assert.Equal("{\"pick\":3}", executed.Node.Output);
            Assert.False(executed.Children[1].Node.IsExecuted);

            executed.Children[1].Node.IsApproved = true;
            var resumed = Engine(new EchoSkillExecution());
            var resumedTree = await Run(resumed, executed);

            Assert.Equal("Complete", resumed.TreeStatus);
            Assert.False(resumedTree.Children[0].Node.IsExecuted);
            Assert.True(resumedTree.Children[1].Node.IsExecuted);
            Assert.Equal("{\"step\":3}", resumedTree.Children[1].Node.Output);
        }

        [Fact]
        public async Task CanceledTokenEndsTheRun()
        {
            var engine = Engine(new EchoSkillExecution());
            engine.InputTree = Json(RootPicking(2, Leaf(2)));

            await Assert.ThrowsAsync<OperationCanceledException>(() => engine.ExecuteAsync(new CancellationToken(true)));
        }

        [Theory]
        [InlineData(InOrOut.Output, "code", 1, "1", true)]
        [InlineData(InOrOut.Output, "code", null, null, true)]
        [InlineData(InOrOut.Output, "code", null, "1", false)]
        [InlineData(InOrOut.Input, "code", 1, 1, false)]
        [InlineData(InOrOut.Output, "other", 1, 1, false)]
        public void ContainsTreeDataFieldMatchesDirectionKeyAndText(InOrOut direction, string key, object stored, object asked, bool expected)
        {
            var data = new TreeData();
            data.inOuts.Add(4, new List<TreeDataField> { new TreeDataField(InOrOut.Output, "code", stored) });

            Assert.Equal(expected, data.ContainsTreeDataField(4, new TreeDataField(direction, key, asked)));
        }
    }
}
