// The host start (not in the first commit): sets up the container, the database and the services,
// refreshes the game list once and keeps the services until Enter is pressed or stdin closes.
using System;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host
{
    public static class Program
    {
        public static IUnityContainer CreateContainer(string databaseName = null)
        {
            var container = new UnityContainer();
            var database = container.Resolve<Database.Module>();
            if (databaseName != null) database.DatabaseName = databaseName;
            database.Initialize();
            container.Resolve<Module>().Initialize();
            return container;
        }

        public static int Main(string[] args)
        {
            Log.Init();
            GlobalFunctions.SetEnglishCulture();
            using (var container = CreateContainer(args.Length > 0 ? args[0] : null))
            {
                container.Resolve<ILicenseServiceHost>().StartPeriodicalValidation();
                var games = container.Resolve<IGameService>().GetGames(true);
                Log.Info(LogModule.ServiceHost, "Host started, games: " + (games.Games?.Count ?? 0));
                Console.WriteLine("GameBooster host running, {0} games. Press Enter to stop.", games.Games?.Count ?? 0);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
