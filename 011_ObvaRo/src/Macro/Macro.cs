namespace ObvaRo.Macro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using ObvaRo4;

    /// <summary>
    /// A named list of actions, run one after another in Position order. After each action the
    /// macro waits for that action's Pause before starting the next; a failing action ends the run.
    /// </summary>
    public class Macro
    {
        public Macro()
        {
            MacroActions = new List<MacroAction>();
        }

        public string Name { get; set; }

        public List<MacroAction> MacroActions { get; set; }

        public Task ExecuteAsync()
        {
            return ExecuteActionsAsync(a => a.ExecuteAsync());
        }

        public Task ExecuteAsync(IROutputGroup og)
        {
            return ExecuteActionsAsync(a => a.ExecuteAsync(og));
        }

        public Task ExecuteAsync(int outputNumber, int outputPower)
        {
            return ExecuteActionsAsync(a => a.ExecuteAsync(outputNumber, outputPower));
        }

        protected async Task ExecuteActionsAsync(Func<MacroAction, Task> execute)
        {
            foreach (var action in MacroActions.OrderBy(a => a.Position).ToList())
            {
                await execute(action);
                if (action.Pause > 0)
                {
                    await Task.Delay(action.Pause);
                }
            }
        }
    }
}
