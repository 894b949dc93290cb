/*
 * FluentValidation rules requiring each of the six MessageTypeProfile ints to be 0 or more. Since
 * ints default to 0, a profile with nothing set passes.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using FluentValidation;

namespace Torritix.Astra.Sdk.Transmitter.Common.Validations
{
    public class MessageTypeProfileValidation : AbstractValidator<MessageTypeProfile>
    {
        public MessageTypeProfileValidation()
        {
            RuleFor(msgPro => msgPro.SchemaId).GreaterThanOrEqualTo(0).WithMessage("SID should be a valid value.");
            RuleFor(msgPro => msgPro.SchemaVersion).GreaterThanOrEqualTo(0).WithMessage("SV should be a valid value.");
            RuleFor(msgPro => msgPro.HeaderSchemaVersion).GreaterThanOrEqualTo(0).WithMessage("HSV should be a valid value.");
            RuleFor(msgPro => msgPro.DataTypeClassification).GreaterThanOrEqualTo(0).WithMessage("DTC should be a valid value.");
            // There is no upper bound or enum check, so any non-negative value passes, including
            // values outside IngestionMessageType.IngestionType.
            RuleFor(msgPro => msgPro.IngestionType).GreaterThanOrEqualTo(0).WithMessage("IGT should be a valid value.");
            RuleFor(msgPro => msgPro.Priority).GreaterThanOrEqualTo(0).WithMessage("PR should be a valid value.");
        }
    }
}
