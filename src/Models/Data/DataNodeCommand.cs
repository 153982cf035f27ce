/*
 * Pairs a display header with an async command that runs the given function on a node. A null
 * command parameter completes without calling the function, and the awaited call does not resume
 * on the captured context.
 */
using System;
using System.Threading.Tasks;
using LUE.Binder;

namespace AnalyzeUI.Engine.Models.Data
{
    public class DataNodeCommand
    {
        public string Header { get; }

        public DataNodeCommand(string header, Func<DataNode, Task> func)
        {
            Header = header;

            AsyncCommand = new AsyncCommand<DataNode>(async (node) =>
            {
                if (node == null)
                {
                    return;
                }

                await func(node).ConfigureAwait(false);
            });
        }

        public AsyncCommand<DataNode> AsyncCommand { get; }
    }
}
