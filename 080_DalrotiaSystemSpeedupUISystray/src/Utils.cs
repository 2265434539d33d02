using System;
using System.Globalization;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
   public static partial class Utils
   {
      /// <summary>
      /// Empty until SetupLanguage runs; NotifyIconMouseMove compares against it to detect a
      /// language change.
      /// </summary>
      public static string CurrentCulture = String.Empty;

      public static void SetupLanguage()
      {
         CurrentCulture = Language.GetSelectedLanguage().CultureCode;

         // Affects only the calling thread; background tasks get the culture through
         // TaskFactory.CultureCode.
         Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(CurrentCulture);
         Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(CurrentCulture);

         TaskFactory.CultureCode = CurrentCulture;
      }

      public static bool IsSilentMode(IUnityContainer container)
      {
         try
         {
            // if the customer does not have an license that includes silent mode, we want to have silent mode to be turned off
            ServiceCommunicator comm = container.Resolve<ServiceCommunicator>();
            // Without the license feature, silent mode reads as off regardless of the stored
            // value.
            if (comm.IsFeatureEnabled(LicenseFeature.SilentMode))
            {
               string value = comm.ReadSetting(SettingsSections.UserInterface, "SilentMode", Defaults.SilentMode);
               // Only the exact string "1" means on; any other stored value means off.
               return "1".Equals(value);
            }
            else
            {
               return false;
            }
         }
         catch (Exception e)
         {
            Log.Error(LogModule.Other, "Can't read silent mode settings, default value will be used, error = " + e.Message);
            return false;
         }
      }

      #region Regsitry wrappers

      /// <summary>
      /// Errors are logged and swallowed, so callers cannot tell whether the write succeeded.
      /// </summary>
      public static void WriteRegistryValue(IUnityContainer container, string section, string key, string value)
      {
         try
         {
            ServiceCommunicator comm = container.Resolve<ServiceCommunicator>();
            comm.WriteSetting(section, key, value);
         }
         catch (Exception e)
         {
            Log.Error(LogModule.Other, "Cannot write registry value: " + e.Message);
         }
      }

      public static void WriteRegistryValue(IUnityContainer container, string section, string key, int value)
      {
         WriteRegistryValue(container, section, key, Convert.ToString(value));
      }

      public static string ReadSetting(IUnityContainer container, string section, string key, string defaultValue)
      {
         try
         {
            ServiceCommunicator comm = container.Resolve<ServiceCommunicator>();
            string value = comm.ReadSetting(section, key, defaultValue);

            return value;
         }
         catch (Exception e)
         {
            Log.Error(LogModule.Other, "Cannot read registry value: " + e.Message);
         }

         // Reached only when resolving or reading throws.
         return defaultValue;
      }

      public static int ReadSetting(IUnityContainer container, string section, string key, int defaultValue)
      {
         // Convert.ToInt32 throws FormatException on a non-numeric stored value; the string
         // overload's catch does not cover this.
         return Convert.ToInt32(ReadSetting(container, section, key, Convert.ToString(defaultValue)));
      }

      #endregion

      #region bo_problem fix
      public static void WaitForServiceIsRunning(IUnityContainer container, CancellationTokenSource cancellationToken)
      {
         ServiceCommunicator comm = container.Resolve<ServiceCommunicator>();
         bool wait = false;

         // give 10 seconds to speedup to start
         while (!cancellationToken.IsCancellationRequested && !comm.ServiceRunning())
         {
            wait = true;

            // do not wait longer as shutdown few sec after login, speedup will stay as paused state
            cancellationToken.Token.WaitHandle.WaitOne(10 * 1000);
         }

         // there have been problems because BO msg was sent to speedup service before system status was initialized
         // thus there was a need to validate again status, wait a few sec to give speedup a chance to startup
         if (wait && !cancellationToken.IsCancellationRequested)
         {
            // wait some time, to give speedup a chance to initialize
            cancellationToken.Token.WaitHandle.WaitOne(new Random().Next(100, 2000)); // 0.1 - 2 sec
         }
      }

      #endregion
   }
}
