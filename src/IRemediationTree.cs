/*
 * Contract for a tree run: set InputTree, await ExecuteAsync, then read ExecutedTree and
 * TreeStatus.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Remediation.Engine
{
    public interface IRemediationTree
    {
        public string InputTree { get; set; }
        public string ExecutedTree { get; set; }
        public string TreeStatus { get; set; }
        public Task ExecuteAsync(CancellationToken cancellationToken);
    }
}
