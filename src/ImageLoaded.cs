/*
 * Downloads a JSON promo description, fills a popup panel with its text, colors and image, then
 * shows it. Init parses the response and hands it to Apply, which either destroys the panel or
 * fills it and starts GetTexture. The panel animates open only after the image arrives, and Click,
 * Close or Escape animate it shut and destroy it a second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;

public class ImageLoaded : MonoBehaviour
{
    [System.Serializable]
    public class WindowClass
    {
        public bool active;
        public string Image;
        public string Title;
        public string Price;
        public string Description;
        public string NoButtonText;
        public string NoButtonColor;
        public string YesButtonText;
        public string YesButtonColor;
        public string appLink;
        /// <summary>
        /// Languages listed here suppress the promo; Apply checks the device's system language
        /// against them.
        /// </summary>
        public List<SystemLanguage> exeptionLanguages = new List<SystemLanguage>();
    }

    public WindowClass Window;

    public Image winImage;
    public Image NoButtonImage, YesButtonImage;
    public Text Title, Description, Price, NoButtonText, YesButtonText;
    public Animator animator;

    private void Start()
    {
        StartCoroutine(Init());
    }

    public IEnumerator Init()
    {
        string url = "https://promo.example/ads/musicracer.txt";
        using WWW request = new WWW(url);
        yield return request;
        if (request.error == null)
        {
            try
            {
                // A malformed body throws here and the catch destroys the panel, so a bad response
                // leaves nothing behind.
                WindowClass newPromo = JsonUtility.FromJson<WindowClass>(request.text);
                Apply(newPromo);
            }
            catch
            {
                Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Apply(WindowClass promo)
    {
        // An inactive promo or a listed language removes the panel before any field is applied.
        if (promo.exeptionLanguages.Contains(Application.systemLanguage) || !promo.active)
        {
            Destroy(gameObject);
            return;
        }

        Window = promo;
        // Runs alongside the text setup below; the panel stays hidden until this download
        // succeeds.
        StartCoroutine(GetTexture(Window.Image));
        Title.text = Window.Title;
        Price.text = Window.Price;
        Description.text = Window.Description;
        NoButtonText.text = Window.NoButtonText;
        YesButtonText.text = Window.YesButtonText;
        Color color;
        // The success flag is ignored, so the button gets whatever value the call leaves in color.
        ColorUtility.TryParseHtmlString(Window.NoButtonColor, out color);
        NoButtonImage.color = color;
        ColorUtility.TryParseHtmlString(Window.YesButtonColor, out color);
        YesButtonImage.color = color;
    }

    IEnumerator GetTexture(string url)
    {
        using UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
        yield return www.SendWebRequest();

        // On failure the error is only logged and Open is never called, so the panel stays closed.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture2D myTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
            Sprite newSprite = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), new Vector2(0.5f, 0.5f));
            winImage.sprite = newSprite;
            Open();
        }
    }

    public void Open()
    {
        animator.SetTrigger("Open");
    }

    public void Close()
    {
        animator.SetTrigger("Close");
        // An int cannot bind to Object.Destroy, so this runs the private coroutine below, leaving
        // one second for the close animation.
        StartCoroutine(Destroy(1));
    }

    public void Click()
    {
        Application.OpenURL(Window.appLink);
        Close();
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    private IEnumerator Destroy(float time)
    {
        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }
}
