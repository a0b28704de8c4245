// Stand-in for PostSharp.Serialization (not served): the attributes and serializer types that
// TraceAttribute and TraceApiAttribute name. Nothing here persists an aspect at build time; a
// serializer writes and reads named values through IArgumentsWriter and IArgumentsReader.
using System;

namespace PostSharp.Serialization
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PSerializableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SerializerAttribute : Attribute
    {
        public SerializerAttribute(Type serializerType) { SerializerType = serializerType; }
        public Type SerializerType { get; }
    }

    public sealed class PortableFormatterConstructorContext { }

    public interface IArgumentsWriter
    {
        void SetValue(string name, object value);
    }

    public interface IArgumentsReader
    {
        T GetValue<T>(string name);
    }

    public abstract class ReferenceTypeSerializer
    {
        public abstract object CreateInstance(Type type, IArgumentsReader constructorArguments);
        public abstract void SerializeObject(object obj, IArgumentsWriter constructorArguments, IArgumentsWriter initializationArguments);
        public abstract void DeserializeFields(object obj, IArgumentsReader initializationArguments);
    }
}
