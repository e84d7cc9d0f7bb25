// What the game's code does with a serialized reference (not a Unity type), read from the IL of
// the class that declares the field, so that a blank placeholder stands where the missing scene had
// the object: a reference that the code only clones is a prefab asset, and a part whose parent
// object the code shows or hides stands in a frame of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine.StandIn
{
    static class CodeUse
    {
        [Flags]
        internal enum Use
        {
            None = 0,
            /// <summary>Handed to Instantiate as what it copies.</summary>
            Cloned = 1,
            /// <summary>Its parent's object is shown or hidden (x.transform.parent.gameObject).</summary>
            ParentObject = 2,
            /// <summary>Anything else: a part used in place.</summary>
            Other = 4,
        }

        static readonly Dictionary<short, OpCode> _opCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(op => op.Value);
        static readonly Dictionary<FieldInfo, Use> _uses = new Dictionary<FieldInfo, Use>();
        static readonly Dictionary<Assembly, Type[]> _types = new Dictionary<Assembly, Type[]>();

        struct Instruction
        {
            public OpCode op;
            public int operand;
        }

        /// <summary>Whether a reference that nothing set is, in the missing scene, a prefab asset: the code only copies it.</summary>
        internal static bool IsCloned(FieldInfo field)
        {
            var use = Of(field);
            return use == Use.Cloned;
        }

        /// <summary>Whether the code shows or hides the parent of the part: the part sat in a frame of its own.</summary>
        internal static bool IsFramed(FieldInfo field)
        {
            return (Of(field) & Use.ParentObject) != 0;
        }

        internal static Use Of(FieldInfo field)
        {
            lock (_uses)
            {
                Use use;
                if (!_uses.TryGetValue(field, out use))
                {
                    use = Scan(field);
                    _uses[field] = use;
                }
                return use;
            }
        }

        static Use Scan(FieldInfo field)
        {
            var use = Use.None;
            foreach (var method in MethodsThatSee(field))
            {
                List<Instruction> code;
                try
                {
                    code = Read(method);
                }
                catch (Exception)
                {
                    continue;
                }
                for (int i = 0; i < code.Count; i++)
                {
                    if (code[i].op != OpCodes.Ldfld && code[i].op != OpCodes.Ldflda) continue;
                    if (!Same(method, code[i].operand, field)) continue;
                    use |= code[i].op == OpCodes.Ldflda ? Use.Other : UseOf(method, code, i);
                }
            }
            return use;
        }

        /// <summary>What is done with the value that the instruction at index pushed.</summary>
        static Use UseOf(MethodBase method, List<Instruction> code, int index)
        {
            int argument, at;
            var consumer = Consumer(method, code, index, out argument, out at);
            if (consumer == null) return Use.Other;
            if (consumer.DeclaringType == typeof(Object))
            {
                if (consumer.Name == "Instantiate" && argument == 0) return Use.Cloned;
                // A null check leaves the reference as it was.
                if (consumer.Name == "op_Equality" || consumer.Name == "op_Inequality" || consumer.Name == "op_Implicit") return Use.None;
            }
            // x.transform.parent.gameObject (for a Transform, x.parent.gameObject)
            if (consumer.Name == "get_transform" && argument == 0) consumer = Consumer(method, code, at, out argument, out at);
            if (consumer != null && consumer.Name == "get_parent" && argument == 0 && consumer.DeclaringType == typeof(Transform))
            {
                consumer = Consumer(method, code, at, out argument, out at);
                if (consumer != null && consumer.Name == "get_gameObject") return Use.ParentObject;
            }
            return Use.Other;
        }

        /// <summary>
        /// The call that takes the value pushed at index as one of its arguments, found by following
        /// the stack of a plain expression; null where the value goes anywhere else (a local, a
        /// branch, a field).
        /// </summary>
        static MethodBase Consumer(MethodBase method, List<Instruction> code, int index, out int argument, out int at)
        {
            argument = -1;
            at = -1;
            int above = 0;
            for (int i = index + 1; i < code.Count; i++)
            {
                var op = code[i].op;
                if (op == OpCodes.Nop) continue;
                if (op == OpCodes.Call || op == OpCodes.Callvirt || op == OpCodes.Newobj)
                {
                    MethodBase called;
                    try
                    {
                        called = method.Module.ResolveMethod(code[i].operand, GenericArguments(method.DeclaringType), method.IsGenericMethod ? method.GetGenericArguments() : null);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    int pops = called.GetParameters().Length + (op != OpCodes.Newobj && !called.IsStatic ? 1 : 0);
                    if (pops > above)
                    {
                        argument = pops - 1 - above;
                        at = i;
                        return called;
                    }
                    var returns = op == OpCodes.Newobj || (called is MethodInfo mi && mi.ReturnType != typeof(void));
                    above = above - pops + (returns ? 1 : 0);
                    continue;
                }
                switch (op.StackBehaviourPop)
                {
                    case StackBehaviour.Pop0:
                        if (op.StackBehaviourPush == StackBehaviour.Push1 || op.StackBehaviourPush == StackBehaviour.Pushi
                            || op.StackBehaviourPush == StackBehaviour.Pushi8 || op.StackBehaviourPush == StackBehaviour.Pushr4
                            || op.StackBehaviourPush == StackBehaviour.Pushr8 || op.StackBehaviourPush == StackBehaviour.Pushref)
                        {
                            above++;
                            continue;
                        }
                        return null;
                    case StackBehaviour.Pop1:
                    case StackBehaviour.Popref:
                        // ldfld, a cast, a box: one value in, one out
                        if (above == 0)
                        {
                            if (op == OpCodes.Castclass || op == OpCodes.Isinst) continue;
                            return null;
                        }
                        if (op.StackBehaviourPush == StackBehaviour.Push0) return null;
                        if (op.StackBehaviourPush == StackBehaviour.Push1_push1) above++;
                        continue;
                    default:
                        return null;
                }
            }
            return null;
        }

        static Type[] GenericArguments(Type t)
        {
            return t != null && t.IsGenericType ? t.GetGenericArguments() : null;
        }

        static bool Same(MethodBase method, int token, FieldInfo field)
        {
            if (token == field.MetadataToken && method.Module == field.Module) return true;
            // A field of a generic class is named through a reference to the class as it is used.
            if ((token >> 24) != 0x0A) return false;
            try
            {
                var resolved = method.Module.ResolveField(token, GenericArguments(method.DeclaringType), method.IsGenericMethod ? method.GetGenericArguments() : null);
                return resolved.MetadataToken == field.MetadataToken && resolved.Module == field.Module;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The methods that can read the field: those of its class, of the classes derived
        /// from it and of the classes nested in them (lambdas, iterators).</summary>
        static IEnumerable<MethodBase> MethodsThatSee(FieldInfo field)
        {
            var owner = field.DeclaringType;
            Type[] all;
            lock (_types)
            {
                if (!_types.TryGetValue(owner.Assembly, out all))
                {
                    try
                    {
                        all = owner.Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        all = e.Types.Where(t => t != null).ToArray();
                    }
                    _types[owner.Assembly] = all;
                }
            }
            const BindingFlags declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var definition = Definition(owner);
            foreach (var t in all)
            {
                if (!Sees(definition, t)) continue;
                foreach (var m in t.GetMethods(declared)) yield return m;
                foreach (var c in t.GetConstructors(declared)) yield return c;
            }
        }

        /// <summary>Whether t is the class, one derived from it, or a class nested in one of them.</summary>
        static bool Sees(Type definition, Type t)
        {
            for (var n = t; n != null; n = n.DeclaringType)
            {
                for (var b = n; b != null; b = b.BaseType)
                {
                    if (Definition(b) == definition) return true;
                }
            }
            return false;
        }

        static Type Definition(Type t)
        {
            return t.IsGenericType ? t.GetGenericTypeDefinition() : t;
        }

        static List<Instruction> Read(MethodBase method)
        {
            var list = new List<Instruction>();
            var body = method.GetMethodBody();
            if (body == null) return list;
            var il = body.GetILAsByteArray();
            int i = 0;
            while (i < il.Length)
            {
                short value = il[i++];
                if (value == 0xFE) value = unchecked((short)(0xFE00 | il[i++]));
                var op = _opCodes[value];
                int operand = 0;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone:
                        break;
                    case OperandType.ShortInlineBrTarget:
                    case OperandType.ShortInlineI:
                    case OperandType.ShortInlineVar:
                        operand = il[i];
                        i += 1;
                        break;
                    case OperandType.InlineVar:
                        operand = BitConverter.ToInt16(il, i);
                        i += 2;
                        break;
                    case OperandType.InlineI8:
                    case OperandType.InlineR:
                        i += 8;
                        break;
                    case OperandType.InlineSwitch:
                        i += 4 + 4 * BitConverter.ToInt32(il, i);
                        break;
                    default:
                        operand = BitConverter.ToInt32(il, i);
                        i += 4;
                        break;
                }
                list.Add(new Instruction { op = op, operand = operand });
            }
            return list;
        }
    }
}
