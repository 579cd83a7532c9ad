// Stand-in for the Google Play Games service (sign-in and saved-games service stand-in): the account, achievements and saved games live in files under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GooglePlayGames
{
    // One connection to the service. Answers come in a later frame, as from the real service.
    public class PlayGamesService
    {
        // Game time a sign-in takes.
        const float SignInSeconds = 0.5f;

        bool signedIn;
        string displayName = "";

        static string Folder
        {
            get { return Path.Combine(Application.persistentDataPath, "playgames"); }
        }

        // Present while the player is signed in on this device: a later start signs in silently.
        static string AccountFile
        {
            get { return Path.Combine(Folder, "account.txt"); }
        }

        static string AchievementsFile
        {
            get { return Path.Combine(Folder, "achievements.txt"); }
        }

        static string SavePath(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(Folder, "saves", name + ".sav");
        }

        public bool IsSignedIn
        {
            get { return signedIn; }
        }

        public string DisplayName
        {
            get { return signedIn ? displayName : ""; }
        }

        // A silent sign-in succeeds only if the player signed in before on this device;
        // an asked-for one signs in the device's account and remembers it.
        public void SignIn(bool silent, Action<bool> callback)
        {
            // The delay here is fixed: every sign-in answers after half a second of game time,
            // whether it succeeds or fails, with no network involved.
            Engine.After(SignInSeconds, () =>
            {
                string name = null;
                try
                {
                    if (silent)
                    {
                        if (File.Exists(AccountFile))
                        {
                            name = File.ReadAllText(AccountFile).Trim();
                        }
                    }
                    else
                    {
                        // An asked-for sign-in here uses the computer's user name, or "Player"
                        // when that is empty, rather than a Google account as the real service
                        // does.
                        name = string.IsNullOrEmpty(Environment.UserName) ? "Player" : Environment.UserName;
                        Directory.CreateDirectory(Folder);
                        File.WriteAllText(AccountFile, name);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("PlayGames: sign-in failed: " + e.Message);
                    name = null;
                }

                signedIn = !string.IsNullOrEmpty(name);
                displayName = signedIn ? name : "";
                Debug.Log("PlayGames: " + (silent ? "silent " : "") + "sign-in " + (signedIn ? "succeeded as " + displayName : "failed: not signed in before"));
                if (callback != null)
                {
                    callback(signedIn);
                }
            });
        }

        public void SignOut()
        {
            if (!signedIn)
            {
                return;
            }
            signedIn = false;
            displayName = "";
            try
            {
                File.Delete(AccountFile);
            }
            catch (Exception e)
            {
                Debug.Log("PlayGames: could not forget the account: " + e.Message);
            }
            Debug.Log("PlayGames: signed out");
        }

        static List<string> ReadAchievements()
        {
            var list = new List<string>();
            if (File.Exists(AchievementsFile))
            {
                foreach (var line in File.ReadAllLines(AchievementsFile))
                {
                    if (line.Length > 0 && !list.Contains(line))
                    {
                        list.Add(line);
                    }
                }
            }
            return list;
        }

        // True when the unlock is accepted (also for one unlocked before).
        public bool UnlockAchievement(string id)
        {
            if (!signedIn || string.IsNullOrEmpty(id))
            {
                return false;
            }
            try
            {
                if (!ReadAchievements().Contains(id))
                {
                    Directory.CreateDirectory(Folder);
                    File.AppendAllText(AchievementsFile, id + "\n");
                    Debug.Log("PlayGames: achievement unlocked: " + id);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.Log("PlayGames: achievement " + id + " not recorded: " + e.Message);
                return false;
            }
        }

        public void ShowAchievements()
        {
            if (!signedIn)
            {
                Debug.Log("PlayGames: achievements need a signed-in player");
                return;
            }
            var list = ReadAchievements();
            Debug.Log("PlayGames: achievements unlocked (" + list.Count + "): " + (list.Count > 0 ? string.Join(", ", list.ToArray()) : "none"));
        }

        // Answers the whole saved game, or null when there is none or no one is signed in.
        public void ReadSavedGame(string name, Action<byte[]> callback)
        {
            Engine.After(0f, () =>
            {
                byte[] data = null;
                if (signedIn)
                {
                    try
                    {
                        var path = SavePath(name);
                        if (File.Exists(path))
                        {
                            data = File.ReadAllBytes(path);
                        }
                        Debug.Log("PlayGames: saved game '" + name + "' " + (data != null ? "read (" + data.Length + " bytes)" : "not found"));
                    }
                    catch (Exception e)
                    {
                        Debug.Log("PlayGames: saved game '" + name + "' unreadable: " + e.Message);
                        data = null;
                    }
                }
                if (callback != null)
                {
                    callback(data);
                }
            });
        }

        // Writes the whole saved game at once; the answer comes in a later frame.
        public void WriteSavedGame(string name, byte[] data, Action<bool> callback)
        {
            bool written = false;
            if (signedIn && data != null)
            {
                try
                {
                    var path = SavePath(name);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var temp = path + ".tmp";
                    File.WriteAllBytes(temp, data);
                    File.Move(temp, path, true);
                    written = true;
                    Debug.Log("PlayGames: saved game '" + name + "' written (" + data.Length + " bytes)");
                }
                catch (Exception e)
                {
                    Debug.Log("PlayGames: saved game '" + name + "' not written: " + e.Message);
                }
            }
            Engine.After(0f, () =>
            {
                if (callback != null)
                {
                    callback(written);
                }
            });
        }
    }
}
