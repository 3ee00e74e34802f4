/*
 * Holds the utility's five stored settings, each a ConfigValue fetched under the SignalDBUtil key
 * at construction. Getters read the stored value as a bool or string, and setters write straight
 * through the ConfigValue, so there is no separate save step.
 */
using ObvaRo.Config;

namespace ObvaRo.SignalDBUtil.Options
{
    public class OptionValues
    {
        private readonly ConfigValue loadLastFile;
        private readonly ConfigValue lastFile;
        private readonly ConfigValue logDecoderOutput;
        private readonly ConfigValue decoderOutputLogFile;
        private readonly ConfigValue includeIrNetBoxInSearch;

        private const string regKeyName = "SignalDBUtil";

        public OptionValues()
        {
            // The third argument is the value given for a setting not yet stored: false here, and
            // an empty string for the two file settings.
            this.loadLastFile = Configuration.Provider.GetOrCreateValue(regKeyName, "LoadLastFile", false);
            this.lastFile = Configuration.Provider.GetOrCreateValue(regKeyName, "LastFile", "");
            this.logDecoderOutput = Configuration.Provider.GetOrCreateValue(regKeyName, "LogDecoderOutput", false);
            this.decoderOutputLogFile = Configuration.Provider.GetOrCreateValue(regKeyName, "DecoderOutputLogFile", "");
            // The stored name is IncludeIrNbInSearch, not the property name, and renaming it would
            // read a different entry. This is the only setting created with true.
            this.includeIrNetBoxInSearch = Configuration.Provider.GetOrCreateValue(regKeyName, "IncludeIrNbInSearch", true);
        }
        
        public bool LoadLastFile
        {
            get => this.loadLastFile.BooleanValue;
            set => this.loadLastFile.Value = value;
        }

        public string LastFile
        {
            get => this.lastFile.StringValue;
            set => this.lastFile.Value = value;
        }

        public bool LogDecoderOutput
        {
            get => this.logDecoderOutput.BooleanValue;
            set => this.logDecoderOutput.Value = value;
        }

        public string DecoderOutputLogFile
        {
            get => this.decoderOutputLogFile.StringValue;
            set => this.decoderOutputLogFile.Value = value;
        }

        public bool IncludeIrNetBoxInSearch
        {
            get => this.includeIrNetBoxInSearch.BooleanValue;
            set => this.includeIrNetBoxInSearch.Value = value;
        }
    }

}
