/*
 * Decides whether a described prerequisite is met, and is reached through a single shared
 * instance. Check rejects incomplete data and unknown type names. DotNet is the only type it
 * evaluates, comparing the highest installed framework version with the required minimum.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    public class PrerequisiteChecker : IPrerequisiteChecker
    {
        #region Instance Member

        private static readonly PrerequisiteChecker Checker = new PrerequisiteChecker();

        /// <summary>
        ///   Gets the instance.
        /// </summary>
        public static PrerequisiteChecker Instance
        {
            get
            {
                return Checker;
            }
        }

        #endregion

        /// <summary>
        ///   Does some checks
        /// </summary>
        /// <param name="prerequisiteData">
        ///   The prerequisite data.
        /// </param>
        /// <returns>
        ///   <b>true</b> if all prerequisites are fulfilled, otherwise <b>false</b>.
        /// </returns>
        public bool Check(PrerequisiteData prerequisiteData)
        {
            if (prerequisiteData == null || prerequisiteData.Value == null || prerequisiteData.Value.Install == null)
            {
                return false;
            }

            PrerequisiteType prerequisiteType;
            // The type name is matched case-insensitively, so "dotnet" selects DotNet.
            if (!Enum.TryParse(prerequisiteData.Type, true, out prerequisiteType))
            {
                return false;
            }

            switch (prerequisiteType)
            {
                case PrerequisiteType.DotNet:
                    return this.CheckDotNetMinVersion(prerequisiteData);
                default:
                    return false;
            }
        }

        private bool CheckDotNetMinVersion(PrerequisiteData prerequisiteData)
        {
            try
            {
                var dotNetVersionTaken = new Version(DotNetInfo.GetHighestVersionInstalled());
                // System.Version compares component by component, so an installed 4.7.2 against a
                // minimum of 4.5 passes. An unspecified component ranks below zero, so "4.5"
                // counts as lower than "4.5.0".
                var minDotNetVersionWanted = new Version(prerequisiteData.Value.MinVersion);

                return dotNetVersionTaken >= minDotNetVersionWanted;
            }
            catch
            {
                return false;
            }
        }
    }
}
