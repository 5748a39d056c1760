/*
 * Shows images from a document that is downloaded as an XML part and a binary part, and reports
 * status and errors to the hosting page through Application.ExternalCall. Public calls only start
 * downloads: ShowDocumentImage, ReplaceThumbnail and UploadDocument store WWW requests in fields,
 * and Update polls those fields each frame. When a request finishes, Update applies it (parses the
 * document, swaps in the thumbnail, or ends the upload), then disposes it and clears the field.
 * The parsed document persists between calls, so ShowImage and later thumbnail replacements work
 * on the last document that loaded.
 */
using System;
using Cyvanix.Cobitto;
using UnityEngine;
using System.IO;

public class MilerelImageViewScript : MonoBehaviour
{
    private Cbtx document = Cbtx.CreateEmpty();
    private WWW xml;
    private WWW bin;
    private string imageName;
    private WWW newThumbnail;
    private WWW upload;
    
    /// <summary>
    /// Sends the current document as a form with its Id and both serialized parts; any failure,
    /// including an upload already in progress, is caught and reported through ShowException.
    /// </summary>
    void UploadDocument(string uri)
    {
        try
        {
            guiText.text = "Uploading: " + uri;
            // Only one upload may be pending; the field is cleared in Update once the request is
            // done.
            if (upload != null)
            {
                throw new InvalidOperationException("Previous uploading exists.");
            }

            CbtxWriter writer = new CbtxWriter();
            MemoryStream xmlStream = new MemoryStream();
            // The writer fills xmlStream with the XML part and returns a second stream holding
            // the binary part; both go into the same form.
            MemoryStream binStream = writer.Write(xmlStream, document);

            WWWForm form = new WWWForm();
            form.AddField("Id", document.Id.ToString());
            form.AddBinaryData("Xml", xmlStream.ToArray(), "index.xml", "application/xml");
            form.AddBinaryData("Bin", binStream.ToArray(), "index.bin", "application/octet-stream");

            upload = new WWW(uri, form);
        }
        catch (Exception ex)
        {
            ShowException(ex);
        }
    }

    void Awake()
    {
        // Notifies the hosting page as soon as the component wakes.
        Application.ExternalCall("OnUnityLoaded");
    }

    /// <summary>
    /// Reports a message in three places: the on-screen text, the Unity log and the page's OnFailed
    /// handler.
    /// </summary>
    void ShowException(string message)
    {
        this.guiText.text = message;
        Debug.Log(message);
        Application.ExternalCall("OnFailed", message);
    }

    /// <summary>
    /// Shows only the short message on screen but passes the full exception text, including the
    /// stack trace, to the log and the page.
    /// </summary>
    void ShowException(Exception ex)
	{
        this.guiText.text = ex.Message;
        Debug.Log(ex.ToString());
        Application.ExternalCall("OnFailed", ex.ToString());
    }

	void Update()
	{
        // Parses only once both parts have finished downloading; if either is still pending,
        // nothing happens until a later frame.
        if (xml != null && xml.isDone && bin != null && bin.isDone)
        {
            this.guiTexture.texture = null;
            this.guiText.text = null;
            try
            {
                CbtxReader reader = new CbtxReader();
                // A new document replaces the old one only if Read succeeds; on failure the
                // previous document stays in place.
                document = reader.Read(new MemoryStream(xml.bytes), bin.bytes, string.Empty);
                ShowImage(imageName);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                // Released and cleared in finally so a failed parse is not retried every frame.
                xml.Dispose();
                bin.Dispose();
                xml = null;
                bin = null;
            }
        }
        if (newThumbnail != null && newThumbnail.isDone)
        {
            try
            {
                // The 120x120 size is only an initial value, because LoadImage resizes the texture
                // to the dimensions of the decoded image.
                Texture2D texture = new Texture2D(120, 120, TextureFormat.ARGB32, false);
                texture.LoadImage(newThumbnail.bytes);

                this.guiTexture.texture = texture;
                this.guiText.text = null;

                Color32[] pixels = texture.GetPixels32();
                // Data holds four bytes per pixel for Rgba32, so a 120x120 image needs 57600
                // bytes.
                Image image = new Image
                {
                    Width = texture.width,
                    Height = texture.height,
                    Format = Format.Rgba32,
                    Name = "{images}/thumbnail",
                    GammaValue = 2.2f,
                    LevelCount = 0,
                    Depth = 0,
                    Data = new byte[texture.width * texture.height * 4],
                };   
                image.SetDataRgba32(pixels);
                // サムネイルを new  image に入替え
                int index = Helper.FindThumbnailIndex(document.Images);
                // The new image replaces the existing thumbnail if one is found; otherwise it is
                // appended to the list.
                if (index >= 0)
                {
                    document.Images[index] = image;
                }
                else
                {
                    document.Images.Add(image);
                }
            }
            catch(System.Security.SecurityException)
            {
                ShowException("SecEx : Update newThumbnail");
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                // Released and cleared whatever the outcome, so each requested thumbnail is
                // applied at most once.
                newThumbnail.Dispose();
                newThumbnail = null;
            }
        }
        // The upload is cleared once it is done, whether or not it succeeded, so a new upload can
        // start.
        if(upload != null && upload.isDone)
        {
            upload.Dispose();
            upload = null;
            this.guiText.text = null;
        }
    }
    public void ShowText(string text)
    {
        this.guiText.text = text;
    }
    public void ShowDocumentImage(string uri)
    {
        // Everything before the first '?' is the document base and the next segment is the image
        // name; for example, "docs/a?{images}/thumbnail" fetches docs/a/index.xml and
        // docs/a/index.bin and selects "{images}/thumbnail". Without a '?', reading strs[1]
        // throws.
        string[] strs = uri.Split(new char[] { '?' });
        xml = new WWW(strs[0] + "/index.xml");
        bin = new WWW(strs[0] + "/index.bin");
        imageName = strs[1];
    }
    public void ShowImage(string name)
    {
        // The texture is cleared first, so an unknown name or a document with no image list leaves
        // nothing displayed.
        this.guiTexture.texture = null;
        ObservableCollection<Image> list = document.Images;
        if (list != null)
        {
            Image image = list.Find(delegate(Image item)
            {
                return item.Name == name;
            });
            if (image != null)
            {
                this.guiTexture.texture = image.ToTexture2D();
            }
        }
    }

    public void ReplaceThumbnail(string uri)
    {
        try
        {
            // Uri requires an absolute address; a relative string throws and is reported through
            // the general catch.
            newThumbnail = new WWW(new Uri(uri).AbsoluteUri);
        }
        catch (System.Security.SecurityException)
        {
            ShowException("SecEx : ReplaceThumbnail");
        }
        catch (Exception ex)
        {
            ShowException(ex);
        }
    }
 }
