/*
 * Builds the uninstall reasons from a fixed list of localization keys. Each reason takes its
 * English translation as Id and the current-language translation as Text. Create shuffles every
 * key but the last and appends the last one as DefaultReason.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Extensions;
using Dalrotia.Spotlight.Bootstrapper.Translation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    [ExportEx(typeof(IReasonFactory))]
    internal class ReasonFactory : IReasonFactory
    {
        private readonly ITranslationManager _translation;

        private readonly string[] _reasons =
        {
            "UninstallReasonTooManyNotifications",
            "UninstallReasonAppDoesntWorkProperly",
            "UninstallReasonDalrotiaSlowsDownPC",
            "UninstallReasonFreeVersionIsTooLimited",
            "UninstallReasonSwitchToAnotherProduct",
            "UninstallReasonTemporary",
            "UninstallReasonOther"
        };

        public ReasonFactory(ITranslationManager translation)
        {
            _translation = translation;
        }

        /// <summary>
        /// A new instance on each read. It is built from the final key with Index Length − 1, which
        /// is 6 here.
        /// </summary>
        public Reason DefaultReason => CreateReason(_reasons.Last(), _reasons.Length - 1);

        public Reason[] Create()
        {
            var reasons = _reasons.Take(_reasons.Length - 1).ToArray();

            reasons.Shuffle(new Random());
            // Select passes each element's position to CreateReason, so Index is the place in the
            // order after Shuffle, not in _reasons. For example, a key that lands first gets Index
            // 0.
            var reasonsWithIndices = reasons.Select(CreateReason).Concat(new[] { DefaultReason });

            return reasonsWithIndices.ToArray();
        }

        private Reason CreateReason(string locId, int index)
        {
            return new Reason(_translation.TranslateToEnglish(locId), _translation.Translate(locId), index);
        }
    }
}
