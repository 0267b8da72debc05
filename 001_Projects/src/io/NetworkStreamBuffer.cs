using System;
using System.Linq;
using System.IO;
using lorvoFen.log;

namespace lorvoFen.io {
    /// <summary>
    /// Fixed-size receive buffer. Bytes 0 to DataSize-1 hold unread data, and the rest is free
    /// space for ReadFrom.
    /// </summary>
    public class NetworkStreamBuffer {
        private byte[] buffer;

        /// <summary>
        /// Buffer size of recvBuffer
        /// </summary>
        public int BufferSize { get { return buffer.Length; } }


        public int DataSize { get; private set; }
        
        /// <summary>
        /// Data in the buffer.the new length of this.
        /// </summary>
        public byte[] Data {
            get {
                // Returns a copy, so callers cannot alter the buffer. Each access allocates a new
                // array.
                var d = new byte[DataSize];
                Array.Copy(buffer, d, DataSize);
                return d;
            }
        }
        
        /// <summary>
        /// Logging helper.It can be set from outside.
        /// </summary>
        public ILogger Logger { get; set; }
        
        /// <summary>
        /// Shrink the buffer.The argument is deleted from the buffer thereafter.
        /// </summary>
        /// <param name="length"></param>
        public void Shrink(int length) {
            Logger.Print(LogLevel.DEBUG, string.Format("Shrink {0} bytes.", length));
            if (0 == length) {
                return;
            }
            // Consumed bytes are dropped by copying the remainder to the front of a fresh array of
            // the same size. With DataSize 10, Shrink(4) keeps 6 bytes at index 0. A length at or
            // beyond DataSize empties the buffer.
            var newBuf = new byte[BufferSize];
            if (length < DataSize) {
                Array.Copy(buffer, length, newBuf, 0, DataSize - length);
                DataSize -= length;
            } else {
                DataSize = 0;
            }
            Logger.Print(LogLevel.DEBUG, string.Format("data size is {0} bytes.", DataSize));
            buffer = newBuf;
        }

        /// <summary>
        /// Reads inputStream up to DataIndex - BufferLength.
        /// </summary>
        /// <param name="inputStream">input-stream source</param>
        /// <returns>Number of read bytes</returns>
        public int ReadFrom(Stream inputStream) {
            // Reads only into the free tail. When the buffer is full the requested count is zero,
            // so the read returns 0.
            int readBytes = inputStream.Read(buffer, DataSize, BufferSize-DataSize);
            Logger.Print(LogLevel.DEBUG, string.Format("Read {0} bytes.", readBytes));
            DataSize += readBytes;
            return readBytes;
        }

        public NetworkStreamBuffer(int bufferSize) {
            buffer = new byte[bufferSize];
            DataSize = 0;
            // Defaults to the null logger so Shrink and ReadFrom can always call Logger.
            this.Logger = LoggerFactory.CreateLogger(LoggerName.NullLogger);
        }
    }
}
