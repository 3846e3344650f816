// Build-time mend of System.Data.SQLite.EF6 1.0.115.5 (an outside package, not part of the product),
// run by 015's build on its bin folder. The EF6 provider calls
// SQLiteConnection.ParseConnectionString(string, bool, bool), which the managed System.Data.SQLite 2.0.4
// that stands in for SQL Server here holds only with a fourth argument (strict); this passes false for it.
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
        byte[] image = File.ReadAllBytes(path);
        var module = ModuleDefinition.ReadModule(new MemoryStream(image), new ReaderParameters { AssemblyResolver = resolver });
        int patched = 0;
        foreach (var method in module.Types.SelectMany(t => t.Methods).Where(m => m.HasBody))
        {
            var il = method.Body.GetILProcessor();
            foreach (var call in method.Body.Instructions.Where(IsOldParse).ToList())
            {
                var old = (MethodReference)call.Operand;
                var target = old.DeclaringType.Resolve().Methods.First(m => m.Name == old.Name && m.Parameters.Count == 4
                    && m.Parameters[0].ParameterType.FullName == "System.String");
                il.InsertBefore(call, il.Create(OpCodes.Ldc_I4_0));
                call.Operand = module.ImportReference(target);
                patched++;
            }
        }
        if (patched > 0) module.Write(path);
        Console.WriteLine("SQLitePatch: " + patched + " call(s) mended in " + path);
        return 0;
    }

    static bool IsOldParse(Instruction i)
    {
        var m = i.Operand as MethodReference;
        return i.OpCode == OpCodes.Call && m != null && m.Name == "ParseConnectionString"
            && m.DeclaringType.FullName == "System.Data.SQLite.SQLiteConnection" && m.Parameters.Count == 3;
    }
}
