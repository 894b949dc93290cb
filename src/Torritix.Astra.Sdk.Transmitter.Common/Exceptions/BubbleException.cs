/*
 * Rethrows the given exception only when a configuration is supplied and its BubbleSdkExceptions
 * flag is set; with a null configuration or the flag off, the call does nothing.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    public class BubbleException
    {
        public void SubscribeBubbleException(Exception exc, ClientConfiguration configuration)
        {
            if (configuration != null && configuration.BubbleSdkExceptions)
            {
                throw exc;
            }
        }
    }
}
