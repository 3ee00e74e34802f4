/*
 * Holds named macros in a dictionary whose keys ignore case under the invariant culture. Adding,
 * removing and renaming raise DataChanged; replacing the whole set through Macros does not.
 * Renaming moves the macro to a new key and then updates its Name, so each key stays equal to the
 * stored macro's name.
 */
namespace ObvaRo.Macro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MacroList
    {
        /// <summary>
        /// Case-insensitive keys make "Fade" and "fade" the same name, both for lookups and for the
        /// duplicate checks.
        /// </summary>
        private Dictionary<string, Macro> macros = new Dictionary<string, Macro>(StringComparer.InvariantCultureIgnoreCase);

        public event EventHandler DataChanged;

        public Macro[] Macros 
        { 
            // Builds a new array on every read, in the dictionary's enumeration order.
            get => macros.Select(kvp => kvp.Value).ToArray(); 
            // A name repeated in value, ignoring case, makes Add throw ArgumentException partway
            // through, leaving only the macros added before it.
            set { macros.Clear(); if (value != null) { foreach (var m in value) { macros.Add(m.Name, m); } } }
        }

        public void AddMacro(Macro newMacro)
        {
            if (macros.ContainsKey(newMacro.Name))
            {
                throw new Exception("A macro with the name " + newMacro.Name + " already exists.");
            }
            macros.Add(newMacro.Name, newMacro);
            OnDataChanged();
        }

        public Macro GetMacro(string name)
        {
            if (!macros.ContainsKey(name))
            {
                return null;
            }
            else
            {
                return macros[name];
            }
        }

        public void RemoveMacro(Macro oldMacro)
        {
            macros.Remove(oldMacro.Name);
            OnDataChanged();
        }

        /// <summary>
        /// Changing only the case of a name, such as "fade" to "Fade", throws here, because
        /// ContainsKey already matches the old entry.
        /// </summary>
        public void UpdateMacroRef(string oldName, string newName)
        {
            if (macros.ContainsKey(newName))
            {
                throw new Exception("Cannot rename macro to " + newName + " as the name already exists.");
            }
            // An unknown oldName throws KeyNotFoundException before anything is removed.
            var macro = macros[oldName];
            macros.Remove(oldName);
            macros.Add(newName, macro);
            macro.Name = newName;
            OnDataChanged();
        }

        /// <summary>
        /// Listeners receive null rather than an EventArgs instance.
        /// </summary>
        private void OnDataChanged()
        {
            if (DataChanged != null)
            {
                DataChanged(this, null);
            }
        }
    }
}
