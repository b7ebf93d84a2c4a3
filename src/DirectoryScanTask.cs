/*
 * Recursively walks a folder tree on a background task and collects the JPEG files that a supplied
 * detector classifies as one of four panorama types. DoInBackground starts the walk at the start
 * folder and fills ResultFiles, and OnPostExecute then hands that list to the completion callback.
 * Thumbnail folders are skipped along with their whole subtree. An exception inside a folder is
 * logged and ends the scan of that folder only.
 */
using System;

public class DirectoryScanTask : AsyncTask
{
        private string StartFolder;
        private PanoImageDetect TypeDetectorDelegate;
        private System.Action<System.Collections.Generic.List<PanoImageFile>> ScanCompletionAction;

        private System.Collections.Generic.List<PanoImageFile> ResultFiles = new System.Collections.Generic.List<PanoImageFile>();

        /// <summary>
        /// Each entry is matched against the end of the full directory path, case sensitive, so
        /// only these exact spellings are skipped.
        /// </summary>
        private string[] SkipDir = {".thumbnails", ".THUMBNAILS", ".thumbs", ".THUMBS"};

        /// <summary>
        /// The extension test is a case-sensitive EndsWith, so a name ending in .Jpg is not
        /// collected.
        /// </summary>
        private string[] JpegExt = { ".jpg", ".JPG", ".jpeg", ".JPEG" };

        public DirectoryScanTask(string path, PanoImageDetect typeDelegate, System.Action<System.Collections.Generic.List<PanoImageFile>> action)
        {
            StartFolder = path;
            TypeDetectorDelegate = typeDelegate;
            ScanCompletionAction = action;
        }

        public override void OnPreExecute()
        {
            TordelinPlugin.LogDebug(this + " pre execute, empty impl, not implemented.");
        }

        public override void Cancel()
        {
            TordelinPlugin.LogDebug(this + " cancel op, empty impl, not implemented.");
        }

        public override void OnPostExecute()
        {
            TordelinPlugin.LogDebug(this + " post execute.");
            ScanCompletionAction.Invoke(ResultFiles);
        }

		public override void DoInBackground()
		{
			DirectorySearch (StartFolder);

		}

		private void DirectorySearch(string dir)
		{
			try
			{
				foreach (string skip in SkipDir)
				{
					if (dir.EndsWith (skip)) 
					{
						return;
					}
				}

				foreach (string f in System.IO.Directory.GetFiles(dir)) 
				{
					bool match = false;
					foreach(string ext in JpegExt)
					{
						if (f.EndsWith (ext))
						{
							match = true;
							break;
						}
					}

					if (!match)
					{
						continue;
					}

                    var panoType = TypeDetectorDelegate(f);
					switch (panoType)
					{
					case TordelinPluginBase.PanoMediaType.CardboardCameraPano:
					case TordelinPluginBase.PanoMediaType.NormalPano:
					case TordelinPluginBase.PanoMediaType.NormalPanoWithGMeta:
					case TordelinPluginBase.PanoMediaType.Stereo_TopLeftBottomRight:
                        var imgInfo = new PanoImageFile();
                        imgInfo.Path = f;
                        // Gives the path relative to the start folder. For example, start
                        // "/sdcard/DCIM" and file "/sdcard/DCIM/a/b.jpg" give "/a/b.jpg".
                        imgInfo.RelPathToVirtualRoot = f.Substring(StartFolder.Length);
                        imgInfo.PanoType = panoType;
                        imgInfo.CreateTime = System.IO.File.GetCreationTime(f);
                        imgInfo.ModTime = System.IO.File.GetLastWriteTime(f);
						ResultFiles.Add (imgInfo);
						break;
					default:
						continue;
					}

				}
					

				// Subfolders are scanned depth first, after this folder's files. Each recursive
				// call has its own catch, so a failing child does not stop its siblings.
				foreach (string d in System.IO.Directory.GetDirectories (dir)) {
					DirectorySearch (d);
				}

			}
			catch (System.Exception ex)
			{
				TordelinPlugin.LogWarn (ex.Message);
			}
		}

}
