/*
 * FluentValidation rules for DeviceProfile. Service tag, manufacturer and model must be non-blank
 * and OsProfile must exist; within OsProfile, the date, version and SKU must be non-blank and
 * GeoId must be at least 0. OsLanguage and SerialNumber have no rule here.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using FluentValidation;

namespace Torritix.Astra.Sdk.Transmitter.Common.Validations
{
    /// <summary>
    /// Rules on OsProfile members read through OsProfile, so a null OsProfile is reported by the
    /// NotNull rule and these nested rules are skipped then.
    /// </summary>
    public class DeviceProfileValidation : AbstractValidator<DeviceProfile>
    {
        public DeviceProfileValidation()
        {
            RuleFor(devProf => devProf.ServiceTag).NotEmpty().WithMessage("Required ST property is either missing, null or empty.");
            RuleFor(devProf => devProf.Manufacturer).NotEmpty().WithMessage("Required MFA property is either missing, null or empty.");
            RuleFor(devProf => devProf.Model).NotEmpty().WithMessage("Required MDL property is either missing, null or empty.");
            RuleFor(devProf => devProf.OsProfile).NotNull().WithMessage("Required OS property is either missing, null or empty.");
            // When applies to the whole chain before it. Without it, reading OobeDate through a
            // null OsProfile would throw NullReferenceException instead of producing a failure.
            RuleFor(devProf => devProf.OsProfile.OobeDate).NotEmpty().WithMessage("Required OBD property is either missing, null or empty.").When(devProf => devProf.OsProfile != null);
            RuleFor(devProf => devProf.OsProfile.OsVersion).NotEmpty().WithMessage("Required OSV property is either missing, null or empty.").When(devProf => devProf.OsProfile != null);
            // Only negative values fail; an unset GeoId is 0 and passes.
            RuleFor(devProf => devProf.OsProfile.GeoId).GreaterThanOrEqualTo(0).WithMessage("Required GEO property is either missing, null or empty.").When(devProf => devProf.OsProfile != null);
            RuleFor(devProf => devProf.OsProfile.OSSKU).NotEmpty().WithMessage("Required SKU property is either missing, null or empty.").When(devProf => devProf.OsProfile != null);
        }
    }
}
