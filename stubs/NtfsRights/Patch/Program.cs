// Build step of the NTFS rights stand-in (not part of the product), run by the parts that set
// folder rights on their compiled assembly: each call of a member of System.IO or
// System.Security.AccessControl whose shape the stand-in NtfsRights.Ntfs holds as a static method
// (same name, same return type, an instance member's object as the first parameter) is pointed
// at that method. Mono can't do NTFS rights (see ../src/Ntfs.cs).
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

static class Program
{
    static int Main(string[] args)
    {
        string path = args[0];
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        var standIn = ModuleDefinition.ReadModule(args[1]).GetType("NtfsRights.Ntfs");
        bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
        var module = ModuleDefinition.ReadModule(path, new ReaderParameters { AssemblyResolver = resolver, ReadWrite = true, ReadSymbols = symbols });
        int patched = 0;
        foreach (var method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody))
        {
            foreach (var call in method.Body.Instructions.Where(i => i.OpCode == OpCodes.Call || i.OpCode == OpCodes.Callvirt))
            {
                var old = call.Operand as MethodReference;
                string space = old?.DeclaringType.Namespace;
                if (space != "System.IO" && space != "System.Security.AccessControl") continue;
                var shape = (old.HasThis ? new[] { old.DeclaringType.FullName } : new string[0]).Concat(old.Parameters.Select(p => p.ParameterType.FullName));
                var target = standIn.Methods.FirstOrDefault(m => m.Name == old.Name && m.ReturnType.FullName == old.ReturnType.FullName
                    && m.Parameters.Select(p => p.ParameterType.FullName).SequenceEqual(shape));
                if (target == null) continue;
                call.OpCode = OpCodes.Call;
                call.Operand = module.ImportReference(target);
                patched++;
            }
        }
        if (patched > 0) module.Write(new WriterParameters { WriteSymbols = symbols });
        module.Dispose();
        Console.WriteLine("NtfsRightsPatch: " + patched + " call(s) pointed at the stand-in in " + path);
        return 0;
    }
}
