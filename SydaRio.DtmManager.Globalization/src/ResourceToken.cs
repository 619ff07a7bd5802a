/*
 * Identifies a piece of localizable text in one of two ways: as a module plus token key with
 * optional format arguments, or as a fixed constant string. It carries that text through data
 * contract serialization and through a hand-written binary format. Serialize and Deserialize must
 * stay in step: both handle a reserved UInt16, a constant flag, then either the constant text or
 * module, token, an args flag and a length-prefixed BinaryFormatter block. Deserializing that
 * block binds only a fixed set of simple types. Equality and hashing look at the constant text or
 * at token and module, never at args.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SydaRio.DtmManager.Globalization
{
    [Serializable]
    [DataContract]
    public class ResourceToken
    {
        private bool _isConstant;
        private string _constantValue;
        private string _module;
        private string _token;
        private object[] _args;

        public const string DefaultModule = "";
        public const string StandardLibraryModule = "dtmMANAGER3_Standard_Library";
        public const string ParameterCoreModule = "dtmMANAGER3_Parameter_Core";

        public ResourceToken(string module, string token)
            : this(module, token, (object[])null)
        {
        }

        /// <summary>
        /// The one- to three-argument overloads wrap their values in a fresh array and forward to
        /// the array constructor.
        /// </summary>
        public ResourceToken(string module, string token, object arg0)
            : this(module, token, new[] { arg0 })
        {
        }

        public ResourceToken(string module, string token, object arg0, object arg1)
            : this(module, token, new[] { arg0, arg1 })
        {
        }

        public ResourceToken(string module, string token, object arg0, object arg1, object arg2)
            : this(module, token, new[] { arg0, arg1, arg2 })
        {
        }

        public ResourceToken(string module, string token, object[] args)
        {
            if (module == null)
                throw new ArgumentNullException("module");
            if (token == null)
                throw new ArgumentNullException("token");
            // Runs before any property is set, so a non-serializable argument aborts construction
            // without a partly built token.
            ValidateArgsArgument(args);

            IsConstant = false;
            Module = module;
            Token = token;
            Args = args;
        }

        public ResourceToken(string constantValue)
        {
            if (constantValue == null)
                throw new ArgumentNullException("constantValue");

            // Constant tokens leave Module, Token and Args null, so code that reads them must
            // check IsConstant first.
            IsConstant = true;
            ConstantValue = constantValue;
        }


        public static ResourceToken Deserialize(BinaryReader binaryReader)
        {
            // Skips the reserved field that Serialize writes as zero; its value is not checked.
            binaryReader.ReadUInt16(); // reserved for future

            bool isConstant = binaryReader.ReadBoolean();
            if (isConstant)
                return new ResourceToken(binaryReader.ReadString());

            string module = binaryReader.ReadString();
            string token = binaryReader.ReadString();
            object[] args = null;
            bool hasArgs = binaryReader.ReadBoolean();
            if (hasArgs)
            {
                int argsLength = binaryReader.ReadInt32();
                // Reads exactly the length-prefixed block, so the reader ends right after this
                // token's data, ready for whatever follows in the stream.
                args = DeserializeFromBinaryData(binaryReader.ReadBytes(argsLength));
            }
            // Goes through the public constructor, so the module, token and args checks apply to
            // data read from the stream as well.
            return new ResourceToken(module, token, args);
        }


        [DataMember]
        public bool IsConstant
        {
            get { return _isConstant; }
            private set { _isConstant = value; }
        }

        [DataMember]
        public string ConstantValue
        {
            get { return _constantValue; }
            private set { _constantValue = value; }
        }

        [DataMember]
        public string Module
        {
            get { return _module; }
            private set { _module = value; }
        }

        [DataMember]
        public string Token
        {
            get { return _token; }
            private set { _token = value; }
        }

        [DataMember]
        public object[] Args
        {
            get { return _args; }
            private set { _args = value; }
        }


        public void Serialize(BinaryWriter binaryWriter)
        {
            binaryWriter.Write((UInt16)0); // reserved for future
            binaryWriter.Write(IsConstant);
            if (IsConstant)
            {
                binaryWriter.Write(ConstantValue);
                return;
            }

            binaryWriter.Write(Module ?? string.Empty);
            binaryWriter.Write(Token);

            // A null and an empty Args array both write false, so an empty array reads back as
            // null.
            bool hasArgs = Args != null && Args.Length > 0;
            binaryWriter.Write(hasArgs);
            if (hasArgs)
            {
                byte[] argsData = SerializeToBinaryData(Args);
                binaryWriter.Write(argsData.Length);
                binaryWriter.Write(argsData);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (GetType() != obj.GetType())
                return false;

            ResourceToken compareResourceToken = obj as ResourceToken;
            if (compareResourceToken == null)
                return false;

            // 어느 한쪽이 Constant 모드일 때
            if (this.IsConstant != compareResourceToken.IsConstant)
                return false;

            // ConstantValue equality
            if (IsConstant)
            {
                // Constant tokens compare by text alone, using case-sensitive string equality.
                return ConstantValue.Equals(compareResourceToken.ConstantValue);
            }

            // Token, Module 모두 같은 경우에만 같다.
            return (Token.Equals(compareResourceToken.Token) &&
                    Module.Equals(compareResourceToken.Module));
        }

        public override int GetHashCode()
        {
            // Nulls out the fields Equals ignores in each mode so that equal tokens get equal
            // hashes, and the anonymous type combines the rest. For example, two non-constant
            // tokens with the same token and module but different args hash alike.
            return new { IsConstant, ConstantValue = (IsConstant ? ConstantValue : null), Token = (IsConstant ? null : Token), Module = (IsConstant ? null : Module) }.GetHashCode();
        }

        public override string ToString()
        {
            return IsConstant
                       ? string.Format(CultureInfo.InvariantCulture, "ResourceToken C[{0}]", ConstantValue ?? "(null)")
                       : string.Format(CultureInfo.InvariantCulture, "ResourceToken T[{0}, {1}]", Token ?? "(null)",
                                       Module ?? "(null)");
        }


        private static byte[] SerializeToBinaryData(object[] args)
        {
            using (var binaryStream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                int argsLength = args.Length;
                // Writes the element count first as its own serialized Int32, so the reader knows
                // how many objects follow; for args {5, "x"} the block holds 2, then 5, then "x".
                formatter.Serialize(binaryStream, argsLength);
                for (int i = 0; i < argsLength; i++)
                    formatter.Serialize(binaryStream, args[i]);
                return binaryStream.ToArray();
            }
        }

        private static object[] DeserializeFromBinaryData(byte[] binaryData)
        {
            using (var binaryStream = new MemoryStream(binaryData))
            {
                var formatter = new BinaryFormatter();
                // The binder limits which types the block may contain; any other type stops
                // deserialization with a SerializationException.
                formatter.Binder = new ArgsBinder();
                // The leading count sizes the array, and each following object is read back in
                // order.
                int argsLength = (int)formatter.Deserialize(binaryStream);
                var args = new object[argsLength];
                for (int i = 0; i < argsLength; i++)
                    args[i] = formatter.Deserialize(binaryStream);
                return args;
            }
        }

        private sealed class ArgsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Looks the type up by assembly-qualified name without throwing, so an unknown
                // type ends in the same exception as a disallowed one.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowedArgType(type))
                    throw new SerializationException("Type is not allowed in args data: " + typeName);
                return type;
            }
        }

        private static bool IsAllowedArgType(Type type)
        {
            // Unwraps arrays of any depth, so int[][] is judged as int and a nested array of
            // allowed elements passes.
            while (type.IsArray)
                type = type.GetElementType();
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                   type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset) ||
                   type == typeof(Guid) || type == typeof(ResourceToken) || type == typeof(object);
        }

        private void ValidateArgsArgument(object[] args)
        {
            if (args == null || args.Length == 0)
                return;
            
            for (var i = 0; i < args.Length; i++)
            {
                // Checks that each element's runtime type is marked serializable, since
                // BinaryFormatter later writes every element.
                if (!args[i].GetType().IsSerializable)
                    throw new ArgumentException("Each element in args argument should be serializable.", "args");
            }
        }
    }
}
