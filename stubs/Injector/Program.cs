// Stand-in for the profiler's post-build injector, limited to the part the runtime DLL needs:
// it embeds DALRORO.Profiler.names.bin and DALRORO.Profiler.hide.bin into a copy of a runtime DLL
// and sets chosen RuntimeConfig static initial values, so that a run points at this machine.
// It does not rewrite any application code; examples/ProfiledApp calls Private as injected code would.
//
// Usage: Injector <runtime.dll> <output.dll> --names <file> [--dotted] [--hide <handle>]...
//                 [--set <RuntimeConfig field>=<value>]...
// names file: one method per line, "Namespace Type Member [ParamType...]" separated by spaces;
// handles are the line numbers, counted from 0. Without --dotted each method is written as the
// three tokens namespace, type, member (004); with --dotted as "Namespace.Type", member, the
// parameter types and a closing "." token (001, 002, 003).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace DALRORO.Stubs.Injector
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Injector <runtime.dll> <output.dll> --names <file> [--dotted] [--hide <handle>]... [--set <field>=<value>]...");
                return 2;
            }
            var tokens = new List<string>();
            var hidden = new List<int>();
            var settings = new List<string>();
            bool dotted = false;
            string namesFile = null;
            for (int i = 2; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--names": namesFile = args[++i]; break;
                    case "--dotted": dotted = true; break;
                    case "--hide": hidden.Add(int.Parse(args[++i])); break;
                    case "--set": settings.Add(args[++i]); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (namesFile != null)
            {
                foreach (string line in File.ReadAllLines(namesFile))
                {
                    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0)
                        continue;
                    if (parts.Length < 3)
                        throw new ArgumentException("expected 'Namespace Type Member [ParamType...]': " + line);
                    if (!dotted)
                    {
                        tokens.AddRange(parts.Take(3));
                        continue;
                    }
                    tokens.Add(parts[0] + "." + parts[1]);
                    tokens.AddRange(parts.Skip(2));
                    tokens.Add(".");
                }
            }

            var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(args[0])));
            Embed(module, "DALRORO.Profiler.names.bin", Encode(tokens));
            var hide = new MemoryStream();
            using (var writer = new BinaryWriter(hide))
            {
                writer.Write(hidden.Count);
                hidden.ForEach(writer.Write);
            }
            Embed(module, "DALRORO.Profiler.hide.bin", hide.ToArray());
            TypeDefinition config = module.GetType("DALRORO.Profiler.RuntimeConfig");
            foreach (string setting in settings)
            {
                int eq = setting.IndexOf('=');
                SetStaticInitialValue(config, setting.Substring(0, eq), setting.Substring(eq + 1));
            }
            module.Write(args[1]);
            Console.WriteLine("Injector: {0} names, {1} hidden, {2} settings -> {3}", tokens.Count, hidden.Count, settings.Count, args[1]);
            return 0;
        }

        static void Embed(ModuleDefinition module, string name, byte[] data)
        {
            var old = module.Resources.FirstOrDefault(r => r.Name == name);
            if (old != null)
                module.Resources.Remove(old);
            module.Resources.Add(new EmbeddedResource(name, ManifestResourceAttributes.Public, data));
        }

        class Node
        {
            public string Token;
            public Node Bit0, Bit1;
            public int Weight;
        }

        /// <summary>
        /// names.bin: Int32 token count, the tree as HuffmanNode.ReadTree reads it (pre-order,
        /// Boolean leaf flag, leaf token as a length-prefixed string), then each token's code bits,
        /// least significant bit of each byte first.
        /// </summary>
        public static byte[] Encode(IList<string> tokens)
        {
            var mem = new MemoryStream();
            var writer = new BinaryWriter(mem);
            writer.Write(tokens.Count);
            if (tokens.Count > 0)
            {
                var queue = tokens.GroupBy(t => t).Select(g => new Node { Token = g.Key, Weight = g.Count() }).ToList();
                while (queue.Count > 1)
                {
                    queue = queue.OrderBy(n => n.Weight).ToList();
                    var parent = new Node { Bit0 = queue[0], Bit1 = queue[1], Weight = queue[0].Weight + queue[1].Weight };
                    queue.RemoveRange(0, 2);
                    queue.Add(parent);
                }
                var codes = new Dictionary<string, List<bool>>();
                WriteTree(writer, queue[0], new List<bool>(), codes);
                var bits = tokens.SelectMany(t => codes[t]).ToList();
                for (int i = 0; i < bits.Count; i += 8)
                {
                    byte b = 0;
                    for (int j = 0; j < 8 && i + j < bits.Count; j++)
                        if (bits[i + j])
                            b |= (byte)(1 << j);
                    writer.Write(b);
                }
            }
            writer.Flush();
            return mem.ToArray();
        }

        static void WriteTree(BinaryWriter writer, Node node, List<bool> path, Dictionary<string, List<bool>> codes)
        {
            writer.Write(node.Token != null);
            if (node.Token != null)
            {
                writer.Write(node.Token);
                codes[node.Token] = path;
                return;
            }
            WriteTree(writer, node.Bit0, new List<bool>(path) { false }, codes);
            WriteTree(writer, node.Bit1, new List<bool>(path) { true }, codes);
        }

        /// <summary>
        /// Replaces the value the type initializer stores into the field, or stores it first
        /// where the initializer leaves the field at its default.
        /// </summary>
        static void SetStaticInitialValue(TypeDefinition type, string fieldName, string value)
        {
            FieldDefinition field = type.Fields.FirstOrDefault(f => f.Name == fieldName && f.IsStatic)
                ?? throw new ArgumentException("no static field " + fieldName + " in " + type.FullName);
            Instruction load = LoadValue(field.FieldType, value);
            MethodDefinition cctor = type.Methods.First(m => m.IsConstructor && m.IsStatic);
            ILProcessor il = cctor.Body.GetILProcessor();
            Instruction store = cctor.Body.Instructions.FirstOrDefault(i => i.OpCode == OpCodes.Stsfld && i.Operand == field);
            if (store == null)
            {
                Instruction first = cctor.Body.Instructions[0];
                il.InsertBefore(first, load);
                il.InsertBefore(first, il.Create(OpCodes.Stsfld, field));
                return;
            }
            il.Replace(store.Previous, load);
        }

        static Instruction LoadValue(TypeReference type, string value)
        {
            switch (type.FullName)
            {
                case "System.String": return Instruction.Create(OpCodes.Ldstr, value);
                case "System.Boolean": return Instruction.Create(OpCodes.Ldc_I4, bool.Parse(value) ? 1 : 0);
                case "System.Int32": return Instruction.Create(OpCodes.Ldc_I4, int.Parse(value));
            }
            TypeDefinition enumType = type.Resolve();
            if (enumType == null || !enumType.IsEnum)
                throw new ArgumentException("cannot set a field of type " + type.FullName);
            // Enum values by name, '|' combining flags, or as a number.
            int result = 0;
            foreach (string part in value.Split('|'))
            {
                FieldDefinition member = enumType.Fields.FirstOrDefault(f => f.IsLiteral && f.Name == part.Trim());
                result |= member != null ? Convert.ToInt32(member.Constant) : int.Parse(part);
            }
            return Instruction.Create(OpCodes.Ldc_I4, result);
        }
    }
}
