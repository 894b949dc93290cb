/*
 * Draws non-negative integers and doubles from a cryptographic RandomNumberGenerator, fetching
 * random bytes one buffer at a time. Every Next overload and NextDouble goes through Next(), which
 * reads four bytes at the current offset and refills the whole buffer once it is used up.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace Torritix.Astra.Sdk.Transmitter.Common.Helper
{
    // Random number generator based on a cryptographically secure RandomNumberGenerator
    // 默认随机数生成器可能是确定的，因为它是根据伪随机数算法生成的数列。可以创建非确定性随机数生成器，
    // 该生成器可以通过使用随机数生成器加密服务提供程序实例或者从类System.Security.Cryptography.RandomNumberGenerator派生的某个类来将随机数据（例如，环境噪声或硬件性能指标）映射到算法中
    [ExcludeFromCodeCoverage]
    public class SecureRandom : IDisposable
    {
        #region Constants

        /// <summary>
        /// 1024 bytes hold 256 Int32 values, and because 1024 is a multiple of 4, every four-byte
        /// read stays inside the buffer.
        /// </summary>
        private const int BUFFERSIZE = 1024;

        #endregion

        #region Attributes (read-only)
        // 随机数缓冲区
        private readonly byte[] randomBuffer; // secure随机数
        // 密码服务提供程序
        private readonly RandomNumberGenerator rngCryptoServiceProvider;

        #endregion

        #region Attributes

        private int bufferOffset;

        #endregion

        #region Constructors

        /// <summary>
        /// Starting the offset at the buffer length makes the first Next call fill the buffer
        /// before reading.
        /// </summary>
        public SecureRandom()
        {
            this.randomBuffer = new byte[BUFFERSIZE];
            // 加密服务提供程序安全的随机数生成器
            this.rngCryptoServiceProvider = RandomNumberGenerator.Create();
            // 设置为偏移量大于random的长度，这样可以获取新的
            this.bufferOffset = this.randomBuffer.Length;
        }
        #endregion
        #region Methods

        public void Dispose()
        {
            this.rngCryptoServiceProvider.Dispose();
            GC.SuppressFinalize(this);
        }

        // Get random non-negative integer
        public int Next()
        {
            // After 256 reads the offset reaches 1024 and a fresh buffer is drawn.
            if (this.bufferOffset >= this.randomBuffer.Length)
            {
                this.FillBuffer();
            }
            // //设置为高31位，最高位为符号位，我们不需要。
            int randomInteger = BitConverter.ToInt32(this.randomBuffer, this.bufferOffset) & 0x7fffffff;
            this.bufferOffset += 4; // One Int32 is 4 bytes

            return randomInteger;
        }

        // Get random non-negative integer smaller than maxValue
        public int Next(int maxValue)
        {
            // maxValue must be positive: Next(6) gives 0 to 5, and zero makes the modulo throw
            // DivideByZeroException.
            return this.Next() % maxValue;
        }

        // Get random integer within a range
        public int Next(int minValue, int maxValue)
        {
            // 如果最大值小于最小值，会抛出异常
            if (maxValue < minValue)
            {
                throw new ArgumentOutOfRangeException("maxValue must be greater than or equal to minValue");
            }

            // The result lies in [minValue, maxValue), so (10, 15) gives 10 to 14; equal bounds
            // return minValue without consuming bytes.
            int range = maxValue - minValue;
            if (range == 0)
            {
                return minValue;
            }
            return minValue + this.Next(range);
        }

        // Get random double between 0 and 1
        public double NextDouble()
        {
            // Dividing by int.MaxValue gives a value from 0.0 up to and including 1.0.
            return this.Next()/2147483647.0;
        }
        // Fill random buffer using cryptographically secure random number generator
        private void FillBuffer()
        {
            this.rngCryptoServiceProvider.GetBytes(this.randomBuffer);
            this.bufferOffset = 0;
        }

        private void GetBytes(byte[] buff) //使用字节数组生成随机数数组，并赋值给buff   
        {
            this.rngCryptoServiceProvider.GetBytes(buff);
        }

        #endregion
    }
}
