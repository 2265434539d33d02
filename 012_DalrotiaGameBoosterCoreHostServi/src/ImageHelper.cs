namespace Dalrotia.GameBooster.Core.Host.Services
{
  using Dalrotia.GameBooster.Core.CommonUtils;
  using Dalrotia.GameBooster.Core.Contracts;
  using static Dalrotia.GameBooster.Core.Contracts.RamDiskArgs; // was "using": RamDiskArgs is a class holding the argument classes
  using System;
  using System.Diagnostics;
  using System.IO;

  /// <summary>
  /// The image helper.
  /// </summary>
  internal class ImageHelper
  {
      /// <summary>
      /// The directory holding the disk images.
      /// </summary>
      private static string _imageDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\GameBooster\\images\\";

      /// <summary>
      ///   Saves a RAM-Disk, or a part of it, to the disk in IMG-Format.
      /// </summary>
      /// <param name="device"> RAM-Disk Device name. </param>
      /// <param name = "mountPoint"> MountPoint of the Device. (For flushing) </param>
      /// <param name="alias"> The alias. </param>
      /// <returns> false if any error occured. </returns>
      public static bool SaveDiskImage(int device, string mountPoint, string alias)
      {
          // Every failure path returns false without throwing, except directory creation and
          // process start, whose exceptions propagate to the caller.
          if (File.Exists("rawcopy.exe"))
          {
              // do we need to create the destination dir?
              if (!Directory.Exists(ImageHelper._imageDir))
              {
                  Log.Info(LogModule.Failsafe, "save image - create dir: " + ImageHelper._imageDir);
                  Directory.CreateDirectory(ImageHelper._imageDir);
              }

              // The alias is appended to the directory unchanged, so it must already be a valid
              // file name; the other methods here use Helper.GetFriendlyName(game.Name) for this
              // part, and both must match for size, existence and delete to find the file.
              string imageFilename = ImageHelper._imageDir + alias + ".img";

              // attempt to delete the existing image, so we can safely overwrite it.
              if (File.Exists(imageFilename))
              {
                  Log.Info(LogModule.Failsafe, "save image - exists: " + imageFilename);
                  try
                  {
                      // The old image is removed before copying, so if the copy later fails or
                      // times out, no image remains for this alias.
                      File.Delete(imageFilename);
                  }
                  catch (Exception e)
                  {
                      Log.Error(LogModule.Failsafe, string.Format("Error saving ram disk image: {0}", e.Message));
                      return false;
                  }
              }

              // a quote would break out of the quoted argument
              if (imageFilename.IndexOf('"') >= 0)
              {
                  Log.Error(LogModule.Failsafe, "invalid image file name: " + imageFilename);
                  return false;
              }

              // Builds "-mld \\.\ImDiskN "<image path>"": the image path is quoted so spaces
              // survive, which is why a quote in it is rejected first. Device 3 gives \\.\ImDisk3.
              string rawArgs = "-mld \\\\.\\ImDisk" + device + " \"" + imageFilename + "\"";

              var startInfo = new ProcessStartInfo
              {
                  FileName = "rawcopy.exe",
                  Arguments = rawArgs,
                  CreateNoWindow = true,
                  WindowStyle = ProcessWindowStyle.Hidden
              };

              Log.Info(LogModule.Failsafe, "save image - start: " + startInfo.FileName + " params: " + rawArgs);

              // rawcopy.exe is looked up relative to the working directory, the same as the
              // File.Exists check above, so the service must run with its install folder as
              // current directory.
              Process rawCopyProcess = Process.Start(startInfo);

              // 5 minutes timeout
              rawCopyProcess.WaitForExit(300000);

              // rawcopy.exe finished
              if (rawCopyProcess.HasExited)
              {
                  // Everything went smoothly.
                  if (rawCopyProcess.ExitCode == 0)
                  {
                      Log.Info(LogModule.Failsafe, "saved image " + alias + " to " + imageFilename);
                      return true;
                  }
                  
                  Log.Info(LogModule.Failsafe, "saved image error " + alias + " exited with code: " + rawCopyProcess.ExitCode);

                  // A non-zero exit code is logged and reported as failure to the caller.
                  return false;
              }
              // something bad happened
              else
              {
                  // The process is not killed on timeout and may keep writing to the image after
                  // false is returned.
                  Log.Error(LogModule.Failsafe, "image saving timeout for " + alias + " at " + imageFilename);
                  return false;
              }
          }
          else
          {
              Log.Error(LogModule.Failsafe, "Could not find rawcopy.exe");
          }

          return false;
      }

      /// <summary>
      /// Deletes the image file:.
      /// </summary>
      /// <param name="game">
      /// The game:.
      /// </param>
      /// <returns>
      /// The <see cref="DefaultResponse"/>:.
      /// </returns>
      public DefaultResponse DeleteImageFile(Game game)
      {
          var response = new DefaultResponse { Response = EResponse.Error };
          string name = Helper.GetFriendlyName(game.Name);

          // can not delete something that doesn't exist.
          if (!File.Exists(_imageDir + name + ".img"))
          {
              // A missing image is reported as its own status rather than as Error, and the stored
              // settings are left untouched.
              return new DefaultResponse { Response = EResponse.ImageDoesntExist };
          }

          Log.Info(LogModule.Failsafe, "Deleting image file " + game.Name + ".img...");

          var fi = new FileInfo(_imageDir + name + ".img");
          try
          {
              fi.Delete();
              // Runs only after the delete succeeded, clearing the game's RAM-disk path and
              // availability both on the passed Game object and through GameService.
              this.RefreshDbAfterRemoving(new RemoveRamDiskArgs { DeleteImageFile = true, Game = game }, Helper.GetFriendlyName(game.Name));
              response.Response = EResponse.Successful;
          }
          catch (IOException)
          {
              // Only IOException is caught; other failures such as missing permission propagate to
              // the caller. The response stays Error and the stored settings are unchanged.
              Log.Error(LogModule.Failsafe, "Can not delete file images\\" + game.Name + ".img");
          }

          return response;
      }

      /// <summary>
      /// Gets Image Size.
      /// </summary>
      /// <param name="game">
      /// The game:.
      /// </param>
      /// <returns>
      /// The <see cref="long"/>:.
      /// </returns>
      public static long GetImageSize(Game game)
      {
          if (!ImageExists(game))
          {
              // 0 means either no image or that the size could not be read; callers cannot tell
              // these apart.
              return 0;
          }
          try
          {
              return new FileInfo(GetImageName(game)).Length;
          }
          catch (Exception e)
          {
              Log.Error(LogModule.Failsafe, "RamDiskService.GetImageSize: " + e.Message);
          }

          return 0;
      }

      /// <summary>
      /// Determines Image exists.
      /// </summary>
      /// <param name="game">
      /// The game:.
      /// </param>
      /// <returns>
      /// The <see cref="bool"/>:.
      /// </returns>
      public static bool ImageExists(Game game)
      {
          return File.Exists(GetImageName(game));
      }

      /// <summary>
      /// Gets Image Name.
      /// </summary>
      /// <param name="game">
      /// The game:.
      /// </param>
      /// <returns>
      /// The <see cref="string"/>:.
      /// </returns>
      public static string GetImageName(Game game)
      {
          return GetImageLocation() + Helper.GetFriendlyName(game.Name) + ".img";
      }

      /// <summary>
      /// Gets Image Location.
      /// </summary>
      /// <returns>
      /// The <see cref="string"/>:.
      /// </returns>
      public static string GetImageLocation()
      {
          // Ends with a backslash, so file names can be appended directly.
          return _imageDir;
      }

      /// <summary>
      ///   Updates the database
      /// </summary>
      /// <param name="args">
      /// The args.
      /// </param>
      /// <param name="gameName">
      /// The game Name.
      /// </param>
      public void RefreshDbAfterRemoving(RemoveRamDiskArgs args, string gameName)
      {
          // When the image is kept, the game is pointed at its image and marked available;
          // otherwise both are cleared. GameService must be set before this is called.
          if (!args.DeleteImageFile)
          {
              string pathRamDisk = _imageDir + gameName + ".img";
              args.Game.PathRamDisk = pathRamDisk;
              args.Game.RamDiskAvailable = true;
              this.GameService.SetRamDisk(new GameSetRamDiskArgs
              {
                  Id = args.Game.Id, 
                  PathRamDisk = _imageDir + gameName + ".img", 
                  RamDiskAvailable = true
              });
          }
          else
          {
              args.Game.PathRamDisk = string.Empty;
              args.Game.RamDiskAvailable = false;
              this.GameService.SetRamDisk(new GameSetRamDiskArgs
              {
                  Id = args.Game.Id, 
                  PathRamDisk = string.Empty, 
                  RamDiskAvailable = false
              });
          }
      }

      /// <summary>
      /// Gets the Game Service.
      /// </summary>
      public IGameService GameService { get; set; }
  }
}
