/*
 * Decides whether an installed desktop application meets a substitute registration condition. It
 * does this by checking that the application's reported display version lies strictly between the
 * condition's minimum and maximum. When the set of installed applications changes, it raises its
 * own ConditionChanged event so callers can re-check registrations.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpSubstitute;
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.AcpSubstitute.InstalledApplication;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpSubstitute.InstalledApplication
{
  [Export(typeof(IConditionEvaluator))]
  public class ConditionEvaluator : IConditionEvaluator
  {
    private readonly IDesktopApplications desktopApplications;
    private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

    [ImportingConstructor]
    public ConditionEvaluator(IDesktopApplications desktopApplications)
    {
      this.desktopApplications = desktopApplications;

      this.desktopApplications.ApplicationDictionaryChanged += (sender, args) =>
      {
        ConditionChanged?.Invoke(this, EventArgs.Empty);
      };
    }

    public event EventHandler ConditionChanged;

    public bool? Evaluate(IRegistrationCondition condition)
    {
      // Returning null means this evaluator cannot judge the condition, so another evaluator gets
      // to decide.
      var installedApplicationCondition = condition as SubstituteRegistrationConditionAttribute;
      if(installedApplicationCondition == null)
        return null;

      AppInfo appInfo = desktopApplications.GetAppInfo(installedApplicationCondition.AppPrototype);
      if (appInfo?.DisplayVersion == null)
      {
        return false;
      }
      try
      {
        // Version needs two to four numeric parts: "7" throws ArgumentException and "abc" throws
        // FormatException, and the catch below turns both into false.
        var appVersion = new Version(appInfo.DisplayVersion);
        var minVersion = installedApplicationCondition.GetMinVersion();
        var maxVersion = installedApplicationCondition.GetMaxVersion();

        // Both bounds are exclusive: with minimum 2.0 and maximum 3.0, a display version of 2.5.1
        // passes but 2.0 and 3.0 fail.
        return appVersion > minVersion && appVersion < maxVersion;
      }
      catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
      {
        logger.Value.Warn("Version could not be parsed " + appInfo.DisplayVersion);
        return false;
      }
    }
  }
}
