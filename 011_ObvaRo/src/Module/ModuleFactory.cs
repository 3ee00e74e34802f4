/*
 * Turns a register byte reported by a module host into a board object, keeping one board per host
 * and position. The high nibble selects the module type and the low nibble the position. A repeat
 * call returns the cached board, or throws if its type differs. Otherwise the factory scans every
 * loaded assembly for a class implementing IModuleBoard whose ModuleTypeAttribute matches. It
 * constructs that class with host, position and protocol handler, wires its CommandSentEvent to
 * the host, and caches it. Each call runs under one static lock, so concurrent calls cannot create
 * two boards for the same slot.
 */
namespace ObvaRo.Module
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;

    public class ModuleFactory
    {
        private static readonly Dictionary<IModuleHost, Dictionary<int, IModuleBoard>> createdModuleList = new Dictionary<IModuleHost, Dictionary<int, IModuleBoard>>();
        private static readonly object factoryLock = new object();

        public static IModuleBoard CreateModule(IModuleHost host, int regByte, ModuleHostProtocolHandler moduleHostProtocolHandler)
        {
            lock (factoryLock)
            {
                // For example, regByte 0x23 gives typeId 2 and position 3.
                var typeId = (regByte >> 4) & 0xF;
                var position = regByte & 0xF;
                // Each host gets its own position table the first time it is seen, so the same
                // position on different hosts maps to different boards.
                if (!createdModuleList.ContainsKey(host))
                {
                    createdModuleList.Add(host, new Dictionary<int, IModuleBoard>());
                }
                Dictionary<int, IModuleBoard> moduleList = createdModuleList[host];
                if (moduleList.ContainsKey(position))
                {
                    var module = moduleList[position];
                    // A cached board reported with a different type id is not replaced; the caller
                    // gets an exception.
                    if ((int)module.ModuleType != typeId)
                    {
                        throw new Exception("Pre-existing module object for this {host, position} is of different type.");
                    }
                    return module;
                }
                IModuleBoard retModule = null;
                var type = typeof(IModuleBoard);

                // The first matching class in assembly enumeration order wins; any later class
                // with the same attribute value is never built.
                foreach (var assemblyTpye in AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).Where(t => type.IsAssignableFrom(t) && t.IsClass))
                {
                    var targetModAttr = Attribute.GetCustomAttribute(assemblyTpye, typeof(ModuleTypeAttribute)) as ModuleTypeAttribute;
                    if (targetModAttr != null && (int)targetModAttr.ModuleType == typeId)
                    {
                        // The class needs a constructor taking a host, an int position and a
                        // ModuleHostProtocolHandler; otherwise Activator throws and nothing is
                        // cached.
                        retModule = (IModuleBoard)Activator.CreateInstance(assemblyTpye, host, position, moduleHostProtocolHandler);
                        // The host shows each command the board sends.
                        retModule.CommandSentEvent += (sender, args) => host.IndicateModuleOutput(args.ModuleId);
                        // The board is cached only after construction and event wiring succeed, so
                        // a failed attempt leaves the slot empty for a retry.
                        moduleList.Add(position, retModule);
                        Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceInfo, $"Have module. Type id = {(ModuleType)typeId}", "MODULE");
                        return retModule;
                    }
                }
                Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceInfo, $"Unable to find class for the module type = {(ModuleType)typeId}", "MODULE");
                // A miss is not cached, so every later call for this slot scans the assemblies
                // again.
                return null;
            }
        }

        /// <summary>
        /// An assembly whose types cannot all load (Mono has no WPF) holds no board and is skipped.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException)
            {
                // Types in that assembly that did load are dropped as well.
                return Type.EmptyTypes;
            }
        }
    }
}
