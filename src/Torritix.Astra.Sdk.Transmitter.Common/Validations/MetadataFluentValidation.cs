/*
 * Validates the four profiles of one message together and throws one exception naming every
 * failure, or returns normally when all pass. It builds fresh validator instances on each call and
 * runs all four before checking any result. Their errors are then joined in a fixed order into a
 * single brace-wrapped, comma-separated message.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Text;

namespace Torritix.Astra.Sdk.Transmitter.Common.Validations
{
    public static class MetadataFluentValidation
    {
        public static void Validate(MessageProfile messageProfile, ApplicationProfile applicationProfile, MessageTypeProfile messageTypeProfile, DeviceProfile deviceProfile)
        {
            StringBuilder builder = new();
            MessageProfileValidation messageProfileValidation = new();
            ApplicationProfileValidation applicationProfileValidation = new();
            MessageTypeProfileValidation messageTypeProfileValidation = new();
            DeviceProfileValidation deviceProfileValidations = new();
            var mesgPfValidResult = messageProfileValidation.Validate(messageProfile);
            var appPfValidResult = applicationProfileValidation.Validate(applicationProfile);
            var mesgTypePfValidResult = messageTypeProfileValidation.Validate(messageTypeProfile);
            var devPfValidationResult = deviceProfileValidations.Validate(deviceProfile);
            if (!mesgPfValidResult.IsValid || !appPfValidResult.IsValid || !mesgTypePfValidResult.IsValid || !devPfValidationResult.IsValid)
            {
                // The order is message, application, message type, then device profile, and each
                // keeps its own validator's rule order.
                List<ValidationFailure> allValidationFailures = new();
                if (!mesgPfValidResult.IsValid)
                {
                    allValidationFailures.AddRange(mesgPfValidResult.Errors);
                }
                if (!appPfValidResult.IsValid)
                {
                    allValidationFailures.AddRange(appPfValidResult.Errors);
                }
                if (!mesgTypePfValidResult.IsValid)
                {
                    allValidationFailures.AddRange(mesgTypePfValidResult.Errors);
                }
                if (!devPfValidationResult.IsValid)
                {
                    allValidationFailures.AddRange(devPfValidationResult.Errors);
                }
                builder.Append("{");
                // Commas go only between entries: with failures A and B the text is {A,B}, and
                // with only A it is {A}. The messages contain commas of their own, so splitting
                // the text on commas does not recover them.
                for (int i = 0; i < allValidationFailures.Count; ++i)
                {
                    builder.Append($"{allValidationFailures[i].ErrorMessage}");
                    if ((allValidationFailures.Count > 1) && (i < allValidationFailures.Count - 1))
                    {
                        builder.Append(",");
                    }
                }
                builder.Append("}");
                // This is a plain System.Exception, so callers can tell a validation failure from
                // other errors only by its text.
                throw new Exception(builder.ToString());
            }
        }
    }
}
