/*
 * Reads fixed-length binary values through the string reader's byte handling. The value, the
 * stream and the length all come from the bytes at the current buffer position.
 */
using global::System.IO;

namespace Devart.DataCompare.SQLServer
{
    internal class SqlDeserializer_Binary : SqlDeserializer_String
    {
        /// <summary>
        /// The base size is the byte count plus 2; for example, binary(16) gives 18.
        /// </summary>
        internal SqlDeserializer_Binary(long bytesCount) : base(2 + (int)(bytesCount))
        {
        }

        /// <summary>
        /// The length is computed by SqlValueSerializer from the current position instead of being
        /// a fixed constant.
        /// </summary>
        internal override unsafe long GetDataLength()
        {
            return SqlValueSerializer.GetDataLength(context.current);
        }

        internal override unsafe object GetValue()
        {
            return base.DeserializeBytes(context.current);
        }

        internal override unsafe Stream GetStream()
        {
            return base.CreateByteStream(context.current);
        }
    }
}
