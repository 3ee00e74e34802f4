/*
 * Tags a board class with the module type that ModuleFactory matches against a register byte's
 * high nibble.
 */
namespace ObvaRo.Module
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleTypeAttribute : Attribute
    {
        public ModuleTypeAttribute(ModuleType moduleType)
        {
            ModuleType = moduleType;
        }

        public ModuleType ModuleType { get; }
    }
}
