/*
 * Carries a value of type T in a WCF message header. Setting Current adds the value to the current
 * operation's outgoing headers. Reading Current takes it from the incoming headers by a fixed
 * header name and a namespace built from T's full type name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ToolControlSystem
{
    [DataContract]
    public class GenericContext<T>
    {
        internal static string TypeName;
        internal static string TypeNamespace;

        /// <summary>
        /// A static constructor runs once for each closed generic type. Each T therefore gets its
        /// own header namespace, while all of them share the name "GenericContext".
        /// </summary>
        static GenericContext()
        {
            GenericContext<T>.TypeNamespace = "net.clr:" + typeof(T).FullName;
            GenericContext<T>.TypeName = "GenericContext";
        }

        public GenericContext(T value)
        {
            this.Value = value;
        }
        public GenericContext() : this(default(T))
        {
        }
        public static GenericContext<T> Current
        {
            get
            {
                try
                {
                    // Returns null when there is no operation context. Any exception thrown while
                    // reading the header, such as when it is absent, also gives null.
                    return OperationContext.Current?.IncomingMessageHeaders.GetHeader
                    <GenericContext<T>>(GenericContext<T>.TypeName, GenericContext<T>.TypeNamespace);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                // The setter needs a current OperationContext and adds a new outgoing header on
                // each assignment.
                MessageHeader<GenericContext<T>> header = new MessageHeader<GenericContext<T>>(value);
                OperationContext.Current.OutgoingMessageHeaders.Add(header.GetUntypedHeader(GenericContext<T>.TypeName, GenericContext<T>.TypeNamespace));
            }
        }
        [DataMember]
        public readonly T Value;
    }
}
