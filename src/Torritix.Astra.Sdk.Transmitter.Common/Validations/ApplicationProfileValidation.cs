/*
 * FluentValidation rules requiring each ApplicationProfile text field to be non-blank; NotEmpty
 * fails null, empty and whitespace-only strings. The transmitter pair has defaults, so it fails
 * only when cleared or when no assembly version is found. The messages call the source fields SoA
 * and SoV, not their JSON keys SA and SV.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using FluentValidation;

namespace Torritix.Astra.Sdk.Transmitter.Common.Validations
{
    public class ApplicationProfileValidation : AbstractValidator<ApplicationProfile>
    {
        public ApplicationProfileValidation()
        {
            RuleFor(appPro => appPro.SourceAgent).NotEmpty().WithMessage("Required SoA property is either missing, null or empty.");
            RuleFor(appPro => appPro.SourceVersion).NotEmpty().WithMessage("Required SoV property is either missing, null or empty.");
            RuleFor(appPro => appPro.CollectingAgent).NotEmpty().WithMessage("Required CA property is either missing, null or empty.");
            RuleFor(appPro => appPro.CollectingVersion).NotEmpty().WithMessage("Required CV property is either missing, null or empty.");
            RuleFor(appPro => appPro.TransmitterAgent).NotEmpty().WithMessage("Required TA property is either missing, null or empty.");
            RuleFor(appPro => appPro.TransmitterVersion).NotEmpty().WithMessage("Required TV property is either missing, null or empty.");
        }
    }
}
