/*
 * Runs on every editor update from load onward and, while the create-new-app flag is set in
 * EditorPrefs, shows a looping progress bar; once the flag clears or ten seconds pass, it removes
 * the bar and resets the flag.
 */
using UnityEditor;
using UnityEngine;

	[InitializeOnLoad]
	class CraftAREditorUpdateListener {
		static int MAX_PROGRESS_BAR_TIME = 10000;

		static int progress = 0;
		static int lastChangeTick = 0;
		static int firstTick = 0;

		static CraftAREditorUpdateListener() {
			EditorApplication.update += Update;
		}

		static void Update() {
			bool creatingNewApp = EditorPrefs.GetBool (LoadCraftAR.PREF_CREATE_NEW_APP);

		    if (creatingNewApp) {
				if (firstTick == 0) {
					firstTick = System.Environment.TickCount;
				}
				if (System.Environment.TickCount - firstTick > MAX_PROGRESS_BAR_TIME) {
					CDebug.LogWarning ("Create new app is taking too long...");
					ClearProgressBars ();
					return;
				}

				if (System.Environment.TickCount - lastChangeTick > 200) {
					lastChangeTick = System.Environment.TickCount;
					// Advances every 200 ms through 10%, 20% … 90%, then wraps to 0.
					progress = (progress + 10) % 100;
					EditorUtility.DisplayProgressBar ("Creating CraftAR App", "Please wait...", progress / 100f);
				}
			}else {
				ClearProgressBars();
			}
		}

		public static void ClearProgressBars() {
			firstTick = 0;
			progress = 0;
			EditorUtility.ClearProgressBar();
			EditorPrefs.SetBool (LoadCraftAR.PREF_CREATE_NEW_APP, false);
		}


	}
