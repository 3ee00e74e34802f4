/*
 * Holds the scheduler's scheduled actions and macros in a form that XmlSerializer can save and
 * load. Both collections are exposed as array properties: getters return copies and setters
 * replace the contents. The other members keep macro names unique without regard to case. They
 * refuse to remove a macro that an action still refers to, and they move action references over
 * when a macro is renamed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ObvaRo.Macro;

namespace ObvaRo.Scheduler {
    public class SchedulerState {

        /// <summary>
        /// This is excluded from XML so only actions and macros are saved.
        /// </summary>
        [XmlIgnore]
        public Rr4ConnectionManager Rr4ConnectionManager { get; set; }


        protected IList<ScheduledAction> actionList = new List<ScheduledAction>();
        /// <summary>
        /// The getter returns a snapshot array, so changing that array does not change the list.
        /// The setter clears the list and then refills it.
        /// </summary>
        public ScheduledAction[] Actions {
            get { return actionList.ToArray(); }
            set { 
                actionList.Clear();
                foreach (ScheduledAction sa in value) actionList.Add(sa);
            }
        }

        public void AddScheduledAction(ScheduledAction newAction) {
            this.actionList.Add(newAction);
        }

        public void RemoveScheduledAction(ScheduledAction oldAction) {
            this.actionList.Remove(oldAction);
        }


        protected IList<Macro.Macro> macroList = new List<Macro.Macro>();
        public Macro.Macro[] Macros {
            get { return macroList.ToArray(); }
            set {
                macroList.Clear();
                foreach(Macro.Macro macro in value) macroList.Add(macro);
            }
        }

        public void AddMacro(Macro.Macro newMacro) {
            // Names are compared ignoring case, so adding "LIGHTS" fails when "Lights" exists.
            if(macroList.Any(m => m.Name.Equals(newMacro.Name, StringComparison.InvariantCultureIgnoreCase))) throw new Exception("A macro with the name " + newMacro.Name + " already exists.");
            this.macroList.Add(newMacro);
        }

        public void RemoveMacro(Macro.Macro macro) {
            // Actions refer to macros by name, ignoring case. Removing a macro is refused while
            // any action still names it.
            if (actionList.Any(a => macro.Name.Equals(a.MacroName, StringComparison.InvariantCultureIgnoreCase))) throw new Exception("Macro is being used by a timed event.");
            this.macroList.Remove(macro);
        }

        /// <summary>
        /// This only rewrites MacroName on the matching actions and does not rename the macro
        /// itself. It throws before changing anything if any macro already has newName.
        /// </summary>
        public void UpdateMacroNameRef(string oldName, string newName) {
            if (macroList.Any(m => m.Name.Equals(newName, StringComparison.InvariantCultureIgnoreCase))) throw new Exception("Cannot rename to " + newName + " as it already exists.");
            IEnumerable<ScheduledAction> linkedActions = actionList.Where(thisAction => oldName.Equals(thisAction.MacroName, StringComparison.InvariantCultureIgnoreCase));
            foreach(ScheduledAction action in linkedActions) action.MacroName = newName;
        }
    }
}
