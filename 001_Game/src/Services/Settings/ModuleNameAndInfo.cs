/*
 * Passing an InfoConfig to ApplyToInfoConfig makes this module, with its six switches, that
 * config's name-and-info section.
 */

namespace Game.Services.Settings
{
    public class ModuleNameAndInfo : InfoModule
    {
        public bool customname;
        public bool configname;
        public bool configdescription;
        public bool operatingcosts;
        public bool repaircleanbutton;
        public bool satisfaction;
        public ModuleNameAndInfo() : base()
        {
        }
        public override void ApplyToInfoConfig(InfoConfig config)
        {
            // A reference is stored, so later switch changes show through config, and a second
            // call just overwrites it.
            config.nameAndInfo = this;
        }
    }
}
