using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Plugin.Skills;
using Torritix.Remediation.Engine;
using Torritix.Remediation.Skills;

// Does the agent's part: builds the engine's container, injects the stand-in agent, log and
// skills, runs the tree in the file named by the first argument and prints the result.
var container = RemediationEngineContainer.GetContainer();
using var nested = container.GetNestedContainer();
nested.Inject<IAgent>(new StandInAgent(new EchoSkillExecution()));
nested.Inject<ILog>(new StandardErrorLog());
nested.Inject<IEnumerable<ISkill>>(Array.Empty<ISkill>());

var engine = nested.GetInstance<IRemediationTree>();
engine.InputTree = File.ReadAllText(args[0]);
try
{
    await engine.ExecuteAsync(CancellationToken.None);
}
catch (Exception ex)
{
    Console.WriteLine(engine.TreeStatus);
    Console.Error.WriteLine(ex.Message);
    return 1;
}
Console.WriteLine(engine.TreeStatus);
Console.WriteLine(engine.ExecutedTree);
return 0;
