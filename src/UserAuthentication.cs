/*
 * Drives sign-in and sign-up against a remote form endpoint and keeps a saved account file that
 * lets later launches sign in without typing. On launch, Start picks one of three screens from
 * whether that file exists and whether the network is reachable. When both hold, CheckUserAcount
 * reads the file and hands its first two colon-separated fields to SignInAct. A successful
 * SignInAct rewrites the file, so the file links each sign-in to the next launch. All feedback
 * goes through the shared MessageBox and MessageText, and LoadingPage stays visible while a
 * request is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class UserAuthentication : MonoBehaviour
{
    /// <summary>
    /// Each input GameObject is read through its Text component, not through an input component.
    /// </summary>
    public GameObject EmailInputField_SignIn;
    public GameObject PasswordInputField_SignIn;

    public GameObject EmailInputField_SignUp;
    public GameObject NickNameInputField_SignUp;
    public GameObject PasswordInputField_SignUp;
    public GameObject RePasswordInputField_SignUp;
    /// <summary>
    /// MessageBox and MessageText form the single message display that every branch below writes
    /// to.
    /// </summary>
    public GameObject MessageBox;
    public GameObject MessageText;

    public GameObject HomePage;
    public GameObject ProfilePage;
    public GameObject LoadingPage;

    IEnumerator Start()
    {
        // Startup is held back for one second before any page is chosen.
        yield return new WaitForSeconds(1f);

        // A saved file with no network falls through to the guest branch, so offline launches
        // never attempt a sign-in.
        if (System.IO.File.Exists(Application.persistentDataPath + "/UserAcount/user.txt") && Application.internetReachability != NetworkReachability.NotReachable)
        {
            LoadingPage.SetActive(true);
            StartCoroutine(CheckUserAcount());
        }
        else if(Application.internetReachability != NetworkReachability.NotReachable)
        {
            ProfilePage.SetActive(true);
            MessageBox.SetActive(true);
            MessageText.GetComponent<Text>().text = "Please Sign-In or Sign-Up";
        }
        else
        {
            ProfilePage.SetActive(false);
            HomePage.SetActive(true);
            MessageBox.SetActive(true);
            MessageText.GetComponent<Text>().text = "You Login as a guest";
        }
    }

    IEnumerator CheckUserAcount()
    {
        WWW userFile = new WWW("file:///" + Application.persistentDataPath + "/UserAcount/user.txt");

        yield return userFile;

        // An empty or whitespace-only file only hides the loading page and leaves the current
        // screen as it is.
        if(userFile.text.Trim() != string.Empty)
        {
            // The file holds "email:password:extra", so [0] and [1] recover the credentials
            // written by SignInAct.
            SignIn(userFile.text.Split(':')[0],userFile.text.Split(':')[1]);
        }
        else
        {
            LoadingPage.SetActive(false);
        }
    }

    void GoSignPage()
    {
        ProfilePage.SetActive(true);
        HomePage.SetActive(false);
    }

    public void SignUp()
    {
        // Checks run in a fixed order: email, nickname, both passwords filled, then passwords
        // matching. Only the first failure is reported.
        if (EmailInputField_SignUp.GetComponent<Text>().text.Trim() != string.Empty)
        {
            if (NickNameInputField_SignUp.GetComponent<Text>().text.Trim() != string.Empty)
            {
                if (PasswordInputField_SignUp.GetComponent<Text>().text.Trim() != string.Empty &&
                    RePasswordInputField_SignUp.GetComponent<Text>().text.Trim() != string.Empty)
                {
                    // The match test compares trimmed text, but SignUpAct sends the untrimmed
                    // password, so "pw " and "pw" pass this check and "pw " is posted.
                    if (PasswordInputField_SignUp.GetComponent<Text>().text.Trim() ==
                        RePasswordInputField_SignUp.GetComponent<Text>().text.Trim())
                    {
                        StartCoroutine(SignUpAct());
                    }
                    else
                    {
                        MessageBox.SetActive(true);
                        MessageText.GetComponent<Text>().text = "Password and repassword must be match";
                    }
                }
                else
                {
                    MessageBox.SetActive(true);
                    MessageText.GetComponent<Text>().text = "Password and repaswword field must be fill";
                }
            }
            else
            {
                MessageBox.SetActive(true);
                MessageText.GetComponent<Text>().text = "Nick name field must be fill";
            }
        }
        else
        {
            MessageBox.SetActive(true);
            MessageText.GetComponent<Text>().text = "Email field must be fill";
        }
    }

    public void LoginBTN()
    {
        // Raw field text is passed on, and SignInAct trims it before posting.
        StartCoroutine(SignInAct(EmailInputField_SignIn.GetComponent<Text>().text, PasswordInputField_SignIn.GetComponent<Text>().text));
    }

    public void SignIn(string email, string pass)
    {
        StartCoroutine(SignInAct(email, pass));
    }

    public IEnumerator SignUpAct()
    {
        LoadingPage.SetActive(true);
        WWWForm form = new WWWForm();

        form.AddField("nickname", NickNameInputField_SignUp.GetComponent<Text>().text);
        form.AddField("email", EmailInputField_SignUp.GetComponent<Text>().text);
        form.AddField("password", PasswordInputField_SignUp.GetComponent<Text>().text);

        WWW sendData = new WWW("http://auth-server.example/OnlineAR/PHP/SignUp.php",form);

        yield return sendData;

        if(string.IsNullOrEmpty(sendData.error) && sendData.isDone)
        {
            MessageBox.SetActive(true);
            // The server's reply is shown verbatim as the sign-up result.
            MessageText.GetComponent<Text>().text = sendData.text;
        }
        else if (!string.IsNullOrEmpty(sendData.error))
        {
            MessageBox.SetActive(true);
            MessageText.GetComponent<Text>().text = "Internet connection failed!\n Please check your internet connection and try again";
        }
        LoadingPage.SetActive(false);
    }

    public IEnumerator SignInAct(string email, string pass)
    {
        LoadingPage.SetActive(true);
        WWWForm form = new WWWForm();

        form.AddField("email", email.Trim());
        form.AddField("password", pass.Trim());

        WWW sendData = new WWW("http://auth-server.example/OnlineAR/PHP/SignIn.php", form);

        yield return sendData;

        if (string.IsNullOrEmpty(sendData.error) && sendData.isDone)
        {
            MessageBox.SetActive(true);
            // Colons in the reply become line breaks for display, e.g. "A:B" shows as A and B on
            // two lines.
            MessageText.GetComponent<Text>().text = sendData.text.Replace(":", "\n");
            print(sendData.text);
            // Any reply other than these two exact failure texts counts as success.
            if (!sendData.text.Equals("Email or Password field is wrong!") && !sendData.text.Equals("Your account is not activated!"))
            {
                System.IO.StreamWriter writer = System.IO.File.CreateText(Application.persistentDataPath + "/UserAcount/user.txt");
                // With email E, password P and reply "A:B", the line written is "E:P:B". The
                // credentials are stored untrimmed, as they were passed in.
                writer.WriteLine(email + ":" + pass + ":" + sendData.text.Split(':')[1]);
                writer.Close();

                // "Home" goes to every component on this GameObject that defines such a method.
                SendMessage("Home");
                LoadingPage.SetActive(false);
            }
            else
            {
                LoadingPage.SetActive(false);
            }
        }
        else if (!string.IsNullOrEmpty(sendData.error))
        {
            MessageBox.SetActive(true);
            MessageText.GetComponent<Text>().text = "Internet connection failed!\n Please check your internet connection and try again";
            LoadingPage.SetActive(false);
        }
        // This runs on every path, so the loading page is hidden even when the request ends
        // without an error and without being done.
        LoadingPage.SetActive(false);
    }
}
