/*
 * A Unity component that drives the account and player-profile flows against a backend:
 * registering, logging in with email or with the device identifier, creating or updating players,
 * converting an anonymous account, resetting a password, and picking a subtopic whose questions
 * are downloaded. Each public action starts a coroutine that checks its input and waits on a WWW
 * request from UserManager. It then decodes the JSON reply into a Hashtable and either reports
 * through OnError or saves locally and raises an event naming the next screen. The PlayerPrefs
 * keys for user id and player id are the shared state between flows: login and registration write
 * the user id, and player creation requires it. Setup must run before anything touches local
 * storage or the backend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using Syranex.Core.Entities;
using Syranex.Core.Entities.DTO;
using Syranex.Core.Entities.Questions;
using Syranex.LearningAPI.BusinessLogicLayer;
using Syranex.LearningAPI.Network;
using Syranex.LearningAPI.Util;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Syranex.LearningAPI.UI
{
    /// <summary>
    /// Relies on the inherited StartCoroutine, OnError and CheckConnection, so the component must
    /// sit on an active GameObject for its coroutines to run.
    /// </summary>
    public class UserRegistration : MonoUI
    {


        /// <summary>
        /// Each instance owns its own managers; the user manager's data context only becomes usable
        /// once Setup has given it a database path.
        /// </summary>
        UserManager usermanager = new UserManager();
        QuestionManager questionmanager = new QuestionManager();

        public int GameFirstSceneId = 0;
        public int CreatePlayerSceneId = 0;
        public int LoginSceneId = 0;

        /// <summary>
        /// this should be called every time app is initalized.
        /// </summary>
        public void Setup(string dbPath, string skidosaccount, string skidospassword)
        {
            // Opens the local store first, then sets the backend credentials on Backend's static
            // members, so they apply to every later request from any caller.
            usermanager._dataContext.Setup(dbPath);

            Backend.SyranexAccount = skidosaccount;
            Backend.SyranexPassword = skidospassword;
        }

        /// <summary>
        /// Raised only with false in this class, at the end of a request flow, whether it succeeded
        /// or failed.
        /// </summary>
        public delegate void LoadStateHandler(bool state);
        public event LoadStateHandler LoadStateChanged;

        /// <summary>
        /// LoginUser is the only raiser here and always passes false.
        /// </summary>
        public delegate void ShowPickPlayerScreenHandler(bool cameFromMathlab);
        public event ShowPickPlayerScreenHandler ShowPickPlayerScreen;

        public delegate void ShowMathlabScreenHandler();
        public event ShowMathlabScreenHandler ShowMathlabScreen;

        public delegate void ShowPickGenderScreenHandler();
        public event ShowPickGenderScreenHandler ShowPickGenderScreen;

        public delegate void UpdatedUserHandler();
        public event UpdatedUserHandler UpdatedUser;

        public void RegisterNewUser(string email, string password)
        {
            // Returns at once; the outcome arrives later through events or OnError.
            StartCoroutine(RegisterUser(email, password));
        }

        private IEnumerator RegisterUser(string email, string password)
        {
            // Empty input ends the flow without a request; it is only logged, and no OnError
            // message reaches the user.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                Log.write("user email or password not set", Log.LOG_TYPE.INFO);
                if (LoadStateChanged != null)
                    LoadStateChanged(false);
                yield break;
            }

            // Yielding a WWW suspends the coroutine until the request has finished.
            WWW www = usermanager.CreateUser(email, password);
            yield return www;


            print(www.text);
            // Decoded before the error check because error bodies may carry a Message field; the
            // result is null when the body is not a JSON object.
            Hashtable resultTable = Json.JsonDecode(www.text) as Hashtable;

            if (!string.IsNullOrEmpty(www.error))
            {
                print(www.error);


                // A non-empty server message wins; otherwise the generic message is shown only
                // when CheckConnection returns true.
                if (resultTable != null && resultTable.ContainsKey("Message") && !string.IsNullOrEmpty(resultTable["Message"].ToString()))
                {
                    OnError(resultTable["Message"].ToString(), true);
                }
                else
                {
                    if (CheckConnection())
                        OnError("An error occured..", true);
                }
            }
            else
            {
                // Stores the server's Id locally with anonymous flag 0 (device logins use 1) and
                // in PlayerPrefs, where RegisterPlayer later reads it.
                usermanager.SaveUser(resultTable["Id"].ToString(), email, password, 0);
                PlayerPrefs.SetString("syranex_userId", resultTable["Id"].ToString());
                print("User registered, id is " + resultTable["Id"]);
                // A fresh account has no players, so the flow continues with the gender screen,
                // which leads to player creation.
                if (ShowPickGenderScreen != null)
                    ShowPickGenderScreen();

            }

            // Reached on both the success and the failure path.
            if (LoadStateChanged != null)
                LoadStateChanged(false);
        }



        public void RegisterNewPlayer(bool cameFromMathlab, bool maleToggle, bool femaleToggle, string nickname, int grade)
        {
            // Both entry points share one coroutine; the second argument selects update (true) or
            // create (false).
            StartCoroutine(RegisterPlayer(cameFromMathlab, false,  maleToggle, femaleToggle, nickname, grade));
        }
        public void UpdatePlayer(bool cameFromMathlab, bool maleToggle, bool femaleToggle, string nickname, int grade)
        {
            StartCoroutine(RegisterPlayer(cameFromMathlab, true, maleToggle, femaleToggle, nickname, grade));
        }

        private IEnumerator RegisterPlayer(bool cameFromMathlab, bool updatePlayer, bool maleToggle, bool femaleToggle, string nickname, int grade)
        {

            // Set by RegisterUser or LoginUser; if it is empty, the coroutine throws instead of
            // calling OnError, and LoadStateChanged is not raised.
            var userId = PlayerPrefs.GetString("syranex_userId");

            if (string.IsNullOrEmpty(userId))
                throw new Exception("UserId is empty");

            // Male takes precedence: both toggles on gives "male", both off leaves "unknown".
            string gender = "unknown";

            if (maleToggle)
                gender = "male";
            else if (femaleToggle)
                gender = "female";



            // Since gender is never empty here, this in practice rejects an empty nickname or a
            // grade below 1, for example grade 0.
            if (string.IsNullOrEmpty(nickname) || string.IsNullOrEmpty(gender) || grade < 1)
            {

                Log.write("player nickname, gender or grade not set", Log.LOG_TYPE.INFO);
                if (LoadStateChanged != null)
                    LoadStateChanged(false);
                yield break;

            }

            // update the players grade/gender/nickname
            if (updatePlayer)
            {
                // The current player is edited and saved locally before the request, so the local
                // copy keeps the new values even if the server call fails.
                var player = GetPlayer();
                player.Gender = gender;
                player.Grade = grade;
                player.Nickname = nickname;

                usermanager.SaveCurrentPlayer(player);
                
                var www = usermanager.UpdatePlayer(player);
                yield return www;

                print(www.text);
                
                // Only a non-empty error string counts as failure; the body is decoded only on
                // this path.
                if (!string.IsNullOrEmpty(www.error))
                {
                    print(www.error);
                    Hashtable resultTable = Json.JsonDecode(www.text) as Hashtable;

                    if (resultTable != null && resultTable.ContainsKey("Message") && !string.IsNullOrEmpty(resultTable["Message"].ToString()))
                    {
                        OnError(resultTable["Message"].ToString(), true);
                    }
                    else
                    {
                        if (CheckConnection())
                            OnError("An error occured..", true);
                    }
                }
                else
                {
                    if (cameFromMathlab)
                    {
                        if (ShowMathlabScreen != null)
                            ShowMathlabScreen();
                    }
                    else
                    {
                        if (ShowMathlabScreen != null)
                            ShowMathlabScreen();
                    }
                }

                if (LoadStateChanged != null)
                    LoadStateChanged(false);
                // Stops the update path from falling through into player creation below.
                yield break;
            }


            // Grade travels as a string, for example 3 becomes "3".
            WWW createWww = usermanager.CreatePlayer(userId, nickname, grade.ToString(), gender);
            yield return createWww;

            print(createWww.text);
            Hashtable createResultTable = Json.JsonDecode(createWww.text) as Hashtable;

            if (!string.IsNullOrEmpty(createWww.error))
            {
                print(createWww.error);



                if (createResultTable != null && createResultTable.ContainsKey("Message") && !string.IsNullOrEmpty(createResultTable["Message"].ToString()))
                {
                    OnError(createResultTable["Message"].ToString(), true);
                }
                else
                {
                    if (CheckConnection())
                        OnError("An error occured..", true);
                }
            }
            else
            {
                // The server returns the new player's id under "PlayerId"; it is saved locally and
                // flushed to PlayerPrefs before SetCurrentPlayer is called, the same order
                // LoginWithPlayer uses.
                string playerId = createResultTable["PlayerId"].ToString();
                usermanager.SavePlayer(userId, playerId, nickname, grade, gender);
                
                PlayerPrefs.SetString("syranex_playerId", playerId);
                PlayerPrefs.Save();
                usermanager.SetCurrentPlayer();
                
                if (cameFromMathlab)
                {
                    if (ShowMathlabScreen != null)
                        ShowMathlabScreen();
                }
                else
                {
                    if (ShowMathlabScreen != null)
                        ShowMathlabScreen();
                }
            }

            if (LoadStateChanged != null)
                LoadStateChanged(false);
        }

        /// <summary>
        /// Switches the active player without a network request, by writing the id and reloading
        /// the current player.
        /// </summary>
        public void LoginWithPlayer(string id)
        {
            PlayerPrefs.SetString("syranex_playerId", id);
            PlayerPrefs.Save();

            usermanager.SetCurrentPlayer();

            print("logged in with player id: " + id);
        }
        public void Login(string email, string password)
        {
            StartCoroutine(LoginUser(false, email, password));
        }

        /// <summary>
        /// Anonymous sign-in: LoginUser replaces the empty strings with the device identifier, used
        /// as both email and password.
        /// </summary>
        public void SkipSignup()
        {
            StartCoroutine(LoginUser(true, "", ""));
        }

        private IEnumerator LoginUser(bool skipsignup, string email, string password)
        {
            // The credential check applies only to email login, because the skip path deliberately
            // passes empty strings.
            if (!skipsignup)
            {
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                {
                    Log.write("user email or password not set", Log.LOG_TYPE.INFO);
                    if (LoadStateChanged != null)
                        LoadStateChanged(false);
                    yield break;
                }
            }

            WWW result = null;
            if (skipsignup)
                result = usermanager.Login(SystemInfo.deviceUniqueIdentifier, SystemInfo.deviceUniqueIdentifier, skipsignup);
            else
                result = usermanager.Login(email, password, skipsignup);

            yield return result;




            print(result.text);
            Hashtable resultTable = Json.JsonDecode(result.text) as Hashtable;

            // A reply without an error still fails here when the body is not a JSON object or
            // lacks UserId.
            if (!string.IsNullOrEmpty(result.error) || resultTable == null || !resultTable.ContainsKey("UserId"))
            {
                print(result.error);

                // Unlike the other flows, Message is passed on even when it is empty.
                if (resultTable != null && resultTable.ContainsKey("Message"))
                    OnError(resultTable["Message"].ToString(), true);
                else if (CheckConnection())
                    OnError("An error occured..", true);
            }else
            {


                // UserId is always present at this point because of the check above; the Message
                // fallback applies only when the key is missing.
                LoginDTO data = new LoginDTO
                {
                    Message = resultTable.ContainsKey("Message") ? resultTable["Message"].ToString() : "An error occured..",
                    UserId = resultTable.ContainsKey("UserId") ? resultTable["UserId"].ToString() : "",
                    UserNames = new List<Player>()


                };

                // The anonymous flag is 1 for device login and 0 for email login, and HasSignedUp
                // later reads it.
                if (skipsignup)
                {
                    usermanager.SaveUser(data.UserId, SystemInfo.deviceUniqueIdentifier,
                        SystemInfo.deviceUniqueIdentifier, 1);
                    print("User registered, id is " + data.UserId);
                }
                else
                {
                    usermanager.SaveUser(data.UserId, email, password, 0);

                }

                // Expects UserNames to be an array of objects with Id, Nickname, Gender and Grade;
                // if the key is missing or not an array, the cast yields null and the foreach
                // throws. Grade arrives as text, for example "2" becomes 2, and every player
                // starts with an empty subtopicId.
                foreach (object playerEntry in resultTable["UserNames"] as ArrayList)
                {
                    var playerTable = playerEntry as Hashtable;

                    data.UserNames.Add(new Player()
                    {
                        id = playerTable["Id"].ToString(),
                        UserId = resultTable["UserId"].ToString(),
                        Nickname = playerTable["Nickname"].ToString(),
                        Gender = playerTable["Gender"].ToString(),
                        Grade = Convert.ToInt32(playerTable["Grade"].ToString()),
                        subtopicId = ""

                    });

                }
                //save players
                foreach (var player in data.UserNames)
                {
                    player.UserId = data.UserId;
                    // Each returned player is written to the local store, tied to the logged-in
                    // user.
                    usermanager.Save(player, true);

                }

                PlayerPrefs.SetString("syranex_userId", data.UserId);

                // The player count picks the next screen: with 0 the player id is cleared and
                // creation starts; with 1 that player is selected automatically; with 2 or more
                // the id is cleared and the picker is shown.
                if (data.UserNames.Count == 0)
                {
                    // if user has no child profiles, show the new player screen
                    PlayerPrefs.SetString("syranex_playerId", "");
                    if (ShowPickGenderScreen != null)
                        ShowPickGenderScreen();
                }
                else if (data.UserNames.Count == 1) {

                    //set the current player
                    PlayerPrefs.SetString("syranex_playerId", data.UserNames[0].id);

                    if (ShowMathlabScreen != null)
                        ShowMathlabScreen();
                }
                else
                {
                    PlayerPrefs.SetString("syranex_playerId", "");
                    if (ShowPickPlayerScreen != null)
                        ShowPickPlayerScreen(false);
                }

                // A single Save flushes both ids written above.
                PlayerPrefs.Save();

            }

            // Also runs after a failure, when it shows whatever ids PlayerPrefs already held.
            print(string.Format("Logged in with user id: {0}, and player id: {1}", PlayerPrefs.GetString("syranex_userId"), PlayerPrefs.GetString("syranex_playerId")));


            if (LoadStateChanged != null)
                LoadStateChanged(false);
        }

        public void SignupUpdate(string email, string password, GameObject signupPanel)
        {
            StartCoroutine(UpdateUser(email, password, signupPanel));
        }

        /// <summary>
        /// Turns the current account, possibly an anonymous device account, into an email account.
        /// </summary>
        private IEnumerator UpdateUser(string email, string password, GameObject signupPanel)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                Log.write("user email or password not set", Log.LOG_TYPE.INFO);
                if (LoadStateChanged != null)
                    LoadStateChanged(false);
                yield break;
            }
            // The local user object is changed before the request, but it is only saved after the
            // server accepts the change.
            var user = usermanager.GetCurrentUser();
            user.Email = email;
            user.Password = password;
            user.anonymous = 0;

            WWW www = usermanager.UpdateUser(user);
            yield return www;


            print(www.text);

            if (!string.IsNullOrEmpty(www.error))
            {
                print(www.error);
                Hashtable resultTable = Json.JsonDecode(www.text) as Hashtable;

                if (resultTable != null && resultTable.ContainsKey("Message") && !string.IsNullOrEmpty(resultTable["Message"].ToString()))
                {
                    OnError(resultTable["Message"].ToString(), true);
                }
                else
                {
                    if (CheckConnection())
                        OnError("An error occured..", true);
                }
            }
            else
            {
                user.Email = email;
                user.Password = password;
                user.anonymous = 0;
                // The flag 0 written here makes HasSignedUp return true afterwards.
                usermanager.Save(user, true);
                if (UpdatedUser != null)
                    UpdatedUser();
                // skipsignup panel
                if (signupPanel != null)
                    signupPanel.SetActive(false);
            }

            if (LoadStateChanged != null)
                LoadStateChanged(false);
        }

        /// <summary>
        /// Unlike the other flows, this coroutine is public, so the caller must start it with
        /// StartCoroutine.
        /// </summary>
        public IEnumerator ResetPassword(string emailResetText)
        {
            print("ResetPassword called");
            if (string.IsNullOrEmpty(emailResetText))
            {
                // An empty email is reported to the user, not just logged as in the other flows.
                OnError("Email field cannot be empty", true);
                print("Email field cannot be null or empty");
                if (LoadStateChanged != null)
                    LoadStateChanged(false);
                yield break;
            }
            WWW www = usermanager.ResetPassword(emailResetText);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                print(www.error);
                Hashtable resultTable = Json.JsonDecode(www.text) as Hashtable;

                if (resultTable != null && resultTable.ContainsKey("Message") && !string.IsNullOrEmpty(resultTable["Message"].ToString()))
                    OnError(resultTable["Message"].ToString(), true);
                else
                {
                    // On a timeout both messages can be raised: first the connection hint, then
                    // the generic one if CheckConnection returns true.
                    if (www.error.ToLower().Contains("timed out"))
                    {
                        OnError("Please check your internet connection", true);
                    }
                    if (CheckConnection())
                        OnError("An error occured..", true);
                }
            }
            else
            {
                
                // Success is also reported through OnError, with false as the second argument.
                OnError("Please check your email", false);
            }

            if (LoadStateChanged != null)
                LoadStateChanged(false);
        }

        /// <summary>
        /// Convert.ToBoolean maps 0 to false, so anonymous 0 gives true and any non-zero value
        /// gives false.
        /// </summary>
        public bool HasSignedUp()
        {
            User user = usermanager.GetCurrentUser();
            return !Convert.ToBoolean(user.anonymous);
        }

        public List<Player> GetUsersPlayers()
        {
            // Filters stored players by the saved user id; before any login the key reads as an
            // empty string.
            string _userId = PlayerPrefs.GetString("syranex_userId");
            return usermanager.GetPlayers(x => x.UserId == _userId);
        }

        public string GetPlayerName()
        {
            // These getters use the current player as returned, with no null check.
            var player = usermanager.GetCurrentPlayer();
            return player.Nickname;
        }

        public int GetPlayerGrade()
        {
            var player = usermanager.GetCurrentPlayer();
            return player.Grade;
        }

        public string GetPlayerId()
        {
            var player = usermanager.GetCurrentPlayer();
            return player.id;
        }

        public Player GetPlayer()
        {
            return usermanager.GetCurrentPlayer();
        }

        public Subtopic GetPlayerSubtopic()
        {
            var player = usermanager.GetCurrentPlayer();
            // The subtopic is resolved from the current player by the question manager.
            return questionmanager.GetCurrentSubtopic(player);
        }


        /// <summary>
        /// Changes only the local copy; the server is not updated here.
        /// </summary>
        public void SetPlayerGrade(int grade)
        {
            var player = usermanager.GetCurrentPlayer();
            player.Grade = grade;
            usermanager.Save(player, true);
        }

        /// <summary>
        /// Saves the choice locally, waits for connectivity, downloads the subtopic's questions,
        /// stores them, then sends the updated player to the server. This coroutine never raises
        /// LoadStateChanged.
        /// </summary>
        public IEnumerator SetPlayerSubtopic(string subtopicId, Text errorText)
        {
            print("SetPlayerSubtopic called subtopicId=" + subtopicId);

            var player = usermanager.GetCurrentPlayer();
            player.subtopicId = subtopicId;
            // The local save runs on a background thread, so it may still be running while the
            // download starts; its exceptions are only printed.
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                try
                {
                    usermanager.SaveCurrentPlayer(player);
                }catch(Exception e)
                {
                    print(e.Message + ": " + e.StackTrace);
                }
            }).Start();

            // Checks up to 10 times, 6 seconds apart, so about a minute at most; after 10 failed
            // checks nothing is downloaded and errorText keeps the connection message.
            int retries = 0;
            while (retries < 10
                && Application.internetReachability == NetworkReachability.NotReachable)
            {
                errorText.text = "Please check your internet connection";
                yield return new WaitForSeconds(6f);
                retries++;
            }
            if(retries < 10)
            {
                errorText.text = "";
                //download the questions
                var www = questionmanager.DownloadQuestions(subtopicId);
                yield return www;

                // The body is copied into a string first, so the background thread gets only the
                // text, not the WWW object.
                var wwwText = www.text;
                Log.write(wwwText, Log.LOG_TYPE.INFO);

                if (string.IsNullOrEmpty(www.error))
                {
                    // Questions are stored only when the download had no error, again on a
                    // background thread whose exceptions are only printed.
                    new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        try
                        {
                            questionmanager.SaveQuestions(wwwText);
                        }catch(Exception e)
                        {
                            print(e.Message + ": " + e.StackTrace);
                        }
                    }).Start();
                }

                // The player update is sent even when the question download failed.
                www = usermanager.UpdatePlayer(player);
                yield return www;

                // After the yield the request has finished, so in effect only the error string
                // decides whether errorText shows a message.
                if (www.isDone)
                {
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        print(www.error);
                        errorText.text = www.error;
                    }
                }
            }
        }
    }
}
