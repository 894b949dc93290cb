/*
 * FluentValidation rules for MessageProfile: the id must be non-empty, both timestamp strings
 * non-blank, and the size positive.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using FluentValidation;

namespace Torritix.Astra.Sdk.Transmitter.Common.Validations
{
    public class MessageProfileValidation : AbstractValidator<MessageProfile>
    {
        public MessageProfileValidation()
        {
            // NotEmpty on a Guid fails only for Guid.Empty, the value an unset id holds.
            RuleFor(msgPro => msgPro.EventUniqueId).NotEmpty().WithMessage("Required EUID property is either missing, null or empty.");
            RuleFor(msgPro => msgPro.EventCreatedUtc).NotEmpty().WithMessage("Required EC property is either missing, null or empty.");
            RuleFor(msgPro => msgPro.EventSentUtc).NotEmpty().WithMessage("Required ES property is either missing, null or empty.");
            // Zero fails, so a message of 0 original bytes is rejected along with negative sizes.
            RuleFor(msgPro => msgPro.OriginalSizeBytes).GreaterThan(0).WithMessage("Required OSB property is either missing, null or empty.");
        }
    }
}
