using System;
using System.IO;

namespace QUAMERA
{
    /// <summary>
    /// Objects that read and write themselves on a caller-supplied Stream, with an int version that
    /// is set and read through the two accessors.
    /// </summary>
    public interface SerializableQUAMERA
    {

        /// <summary>
        /// Serialize Object
        /// </summary>
        /// <param name="stream"></param>
        void Serialize(Stream stream);

        /// <summary>
        /// Deserialize Object
        /// </summary>
        /// <param name="stream"></param>
        void Deserialize(Stream stream);

        /// <summary>
        /// set Version
        /// </summary>
        void setVersionSerialisation(int value);

        /// <summary>
        /// get Version
        /// </summary>
        int getVersionSerialisation();
    }
}
