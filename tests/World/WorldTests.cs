// The avatar world, the screens that change it and the dev scenes, run through the host on the
// placeholder StreamingAssets and on documents the tests write (issue 8).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Cyvanix.Cobitto;
using UnityEngine;
using Xunit;
using Camera = UnityEngine.Camera;
using Image = Cyvanix.Cobitto.Image;

namespace Tests.World
{
    using App = Tests.Screens.App;

    /// <summary>
    /// Each test drives one program through App's host commands and reads what it drew ("screen")
    /// or built ("objects"). The static helpers below run through App.Inside, which loads this
    /// assembly again inside that program's load context, so their Unity and Core calls and their
    /// statics (paged, thumbnail) belong to that test's program and not to the test runner's copy.
    /// </summary>
    public class WorldTests
    {
        // Items of the placeholder registries.
        const string MaleBody = "b0a9d76c-cb8c-4078-b2eb-568bc8a85288";
        /// <summary>
        /// GenderSelector stores Tops1 as the male default; the Closet test switches to Tops2 and
        /// checks that Tops1 is gone.
        /// </summary>
        const string Tops1 = "5fc8356e-4e76-4c9b-80b5-e72d3dacab28";
        const string Tops2 = "5b55e894-faaf-42ac-aeac-0482ed2b9a44";
        /// <summary>
        /// The glasses item sits in the fifth category folder (index 4 in OpenCloset).
        /// </summary>
        const string Glasses = "76b94784-4ccf-4744-acb8-726a548b683c";
        /// <summary>
        /// The background item listed by BackgroundSelector and loaded through AspectSelector's
        /// SetBackground.
        /// </summary>
        const string Stage = "c4e69354-5414-4c4a-8543-c9d7489eeb8d";

        static string Objects(App app, string name)
        {
            // Gives an empty string instead of null when no object line starts with "name:", so
            // the Contains checks simply stay false and Until keeps waiting instead of throwing.
            return app.Do("objects").Split('\n').FirstOrDefault(l => l.StartsWith(name + ":")) ?? string.Empty;
        }

        // The indices of the buttons of that size ("150x150"), as the screen lists them.
        static string[] Buttons(App app, string size)
        {
            // Uses the same parsing as App.Fill: a line starting "[12]" gives "12", which "click
            // 12" accepts. A disabled button's line ends with "(disabled)" rather than the size,
            // so only enabled buttons are counted.
            return app.Screen.Split('\n').Where(l => l.Contains("] Button ") && l.EndsWith(" " + size)).Select(l => l.Substring(1, l.IndexOf(']') - 1)).ToArray();
        }

        // GenderSelector: the male button (left), then the world is reset and Top shows it.
        static void ChooseMale(App app)
        {
            app.Do("scene GenderSelector");
            app.WaitForScene("GenderSelector");
            // The 400x380 buttons are the two gender choices.
            ClickFirst(app, "400x380");
            // Waiting for Top means the choice has been applied before callers look at MyAvatar or
            // the prefs.
            app.WaitForScene("Top");
        }

        // Clicks the first button of that size, once one is drawn enabled.
        static void ClickFirst(App app, string size)
        {
            // The failure text is worked out once, before Until starts, so a timeout reports the
            // screen as it was before waiting.
            app.Until(() => Buttons(app, size).Length > 0, app.Screen);
            // Assert.Empty fails when the host prints a complaint about the click.
            Assert.Empty(app.Do("click " + Buttons(app, size)[0]));
        }

        // Room → Closet → the category folder at that position.
        static void OpenCloset(App app, int folder)
        {
            app.Do("scene Room");
            app.WaitForScene("Room");
            // The first 360x160 button of Room opens Closet.
            ClickFirst(app, "360x160");
            app.WaitForScene("Closet");
            // The 20 category folders.
            app.Until(() => Buttons(app, "150x150").Length == 20, app.Screen);
            // The index counts into the 20 folders as listed: 0 holds the tops and 4 the glasses
            // in the tests below.
            app.Do("click " + Buttons(app, "150x150")[folder]);
        }

        [Fact]
        public void World_WithGender_BuildsAvatarAndRoomAndPlaysTheAnimation()
        {
            using (App app = new App())
            {
                // The Gender pref is written straight into the program's PlayerPrefs while the
                // splash scene runs, without going through GenderSelector; the test then expects
                // the program to reach Top and build the world.
                app.Inside(typeof(WorldTests), nameof(SetPref), "Gender", "Female");
                app.WaitForScene("Top");
                // The avatar's mesh counts show the parts were joined into a single skinned mesh;
                // MyRoom is expected to have 4 vertices.
                app.Until(() => Objects(app, "MyAvatar").Contains("SkinnedMeshRenderer(10 vertices, 6 triangles)"), Objects(app, "MyAvatar"));
                Assert.Contains("SkinnedMeshRenderer(4 vertices, 2 triangles)", Objects(app, "MyRoom"));
                // Three bones are expected on the joined avatar.
                Assert.Equal(3, app.Inside(typeof(WorldTests), nameof(AvatarBones)));
                // One submesh for each mesh of the joined parts, each with its material.
                Assert.Equal(new[] { 2, 2 }, app.Inside(typeof(WorldTests), nameof(AvatarSubMeshes)));

                // Spine is sampled three times, 0.15 seconds of frames apart; more than one
                // distinct value means the animation moves it.
                float[] angles = new float[3];
                for (int i = 0; i < angles.Length; i++)
                {
                    app.Do("wait 0.15");
                    angles[i] = (float)app.Inside(typeof(WorldTests), nameof(SpineAngle));
                }
                Assert.True(angles.Distinct().Count() > 1, string.Join(", ", angles));
            }
        }

        // The document ids of the look the server keeps for the signed-in account.
        static string ServerLook()
        {
            // users[0] is taken as the signed-in account; the model ids of its first avatar's
            // first aspect are joined with commas.
            List<User> users = Tests.Friends.Steps.Wait<List<User>>(r => Core.Client.GetUsers(true, true, r)).Content;
            return string.Join(",", users[0].Avatars[0].Aspects[0].Models.Select(m => m.Id));
        }

        static void SetPref(string key, string value)
        {
            // Runs inside the program, so the value lands in the program's own PlayerPrefs.
            PlayerPrefs.SetString(key, value);
        }

        static int AvatarBones()
        {
            return GameObject.Find("MyAvatar").GetComponent<SkinnedMeshRenderer>().bones.Length;
        }

        static int[] AvatarSubMeshes()
        {
            GameObject avatar = GameObject.Find("MyAvatar");
            // Submesh count and material count, expected to match as {2, 2}.
            return new[] { avatar.GetComponent<MeshFilter>().sharedMesh.subMeshCount, avatar.GetComponent<SkinnedMeshRenderer>().materials.Length };
        }

        static float SpineAngle()
        {
            // The z component of the rotation quaternion, not an angle in degrees; the test only
            // needs it to change between frames.
            return GameObject.Find("Spine").transform.localRotation.z;
        }

        [Fact]
        public void GenderSelector_Male_StoresDefaultsAndTopShowsTheWorld()
        {
            // Starts straight at GenderSelector, skipping the splash scene.
            using (App app = new App("GenderSelector"))
            {
                ClickFirst(app, "400x380");
                app.WaitForScene("Top");
                Assert.Equal("Male", app.Pref("Gender"));
                Assert.Contains(MaleBody, app.Pref("Aspects"));
                Assert.Contains(Tops1, app.Pref("Aspects"));
                // The wallpaper object is expected to exist but be inactive.
                Assert.Contains("Wallpaper(Clone) (inactive)", app.Do("objects"));
                app.Until(() => Objects(app, "MyAvatar").Contains("(10 vertices, 6 triangles)"), Objects(app, "MyAvatar"));
            }
        }

        [Fact]
        public void Closet_ChoosingTopsReplacesTheTopsAndTheServerKeepsThem()
        {
            // A fresh name keeps this sign-up from clashing with accounts made by other tests,
            // since the server stays up for the whole run.
            string name = App.NewName();
            using (App app = new App("Top"))
            {
                // Signing up before choosing the gender ties the look to an account, so the server
                // has something to keep.
                app.SignUp(name, "password1");
                ChooseMale(app);
                OpenCloset(app, 0);
                // Tops: the way back, then both tops of the registry.
                string[] tiles = Buttons(app, "150x150");
                // The tops folder lists three tiles: back, Tops1, Tops2; so tiles[2] is Tops2.
                Assert.Equal(3, tiles.Length);
                app.Do("click " + tiles[2]);
                app.Until(() => app.Pref("Aspects").Contains(Tops2), app.Pref("Aspects"));
                Assert.DoesNotContain(Tops1, app.Pref("Aspects"));
                // ServerLook queries the server from inside the program, so the check waits until
                // the program has uploaded the new look.
                app.Until(() => ((string)app.Inside(typeof(WorldTests), nameof(ServerLook))).Contains(Tops2), "not on the server");
            }
            // A second App is a new install: new load context and no PlayerPrefs but Server, so
            // Tops2 and Male can only come back through the login.
            using (App app = new App("Top"))
            {
                app.Do("scene ChangeAccount");
                app.WaitForScene("ChangeAccount");
                app.Fill("Username or Email Address", name);
                app.Fill("Password (8-16 characters)", "password1");
                app.Click("Login");
                app.WaitForScene("Top");
                app.Until(() => app.Pref("Aspects").Contains(Tops2), app.Pref("Aspects"));
                Assert.Equal("Male", app.Pref("Gender"));
                // The avatar of the new install is built from the look the server keeps.
                app.Until(() => Objects(app, "MyAvatar").Contains("(10 vertices, 6 triangles)"), Objects(app, "MyAvatar"));
            }
        }

        [Fact]
        public void Closet_RemoveTakesTheGlassesOff()
        {
            using (App app = new App("Top"))
            {
                ChooseMale(app);
                OpenCloset(app, 4);
                // Glasses: the way back, Remove, then the glasses of the registry.
                string[] tiles = Buttons(app, "150x150");
                Assert.Equal(3, tiles.Length);
                app.Do("click " + tiles[2]);
                // Wearing the glasses raises the avatar from 10 to 14 vertices; tiles[1] is Remove
                // and brings it back to 10.
                app.Until(() => Objects(app, "MyAvatar").Contains("(14 vertices"), Objects(app, "MyAvatar"));
                Assert.Contains(Glasses, app.Pref("Aspects"));

                app.Do("click " + tiles[1]);
                app.Until(() => Objects(app, "MyAvatar").Contains("(10 vertices"), Objects(app, "MyAvatar"));
                Assert.DoesNotContain(Glasses, app.Pref("Aspects"));
            }
        }

        [Fact]
        public void Closet_LeftStickScrollsTheFolders()
        {
            using (App app = new App("Top"))
            {
                ChooseMale(app);
                OpenCloset(app, 0);
                // The folder opened by the click is ready once three tiles are listed.
                app.Until(() => Buttons(app, "150x150").Length == 3, app.Screen);
                string first = app.Screen.Split('\n').First(l => l.EndsWith("150x150"));
                // The first tile starts at y 220. After the stick is held up for 0.2 seconds its y
                // must be lower: "@840,220 150x150" splits at ',' into "220 150x150", then at ' '
                // into "220".
                Assert.Contains("@840,220 ", first);
                app.Do("stick left 0 1", "wait 0.2", "stick left 0 0");
                first = app.Screen.Split('\n').First(l => l.EndsWith("150x150"));
                Assert.True(float.Parse(first.Split(',')[1].Split(' ')[0]) < 220f, first);
            }
        }

        [Fact]
        public void BackgroundSelector_ListsTheStageAndLoadsItIntoMyRoom()
        {
            using (App app = new App("Top"))
            {
                ChooseMale(app);
                // Waiting for the 4-vertex default room first means the later 8-vertex check can
                // only be met by the stage.
                app.Until(() => Objects(app, "MyRoom").Contains("(4 vertices"), Objects(app, "MyRoom"));
                app.Do("scene BackgroundSelector");
                app.WaitForScene("BackgroundSelector");
                // One tile, the size of its 150x150 thumbnail.
                app.Until(() => Buttons(app, "150x150").Length > 0, app.Screen);
                string[] tiles = Buttons(app, "150x150");
                Assert.Single(tiles);
                app.Do("click " + tiles[0]);
                app.Until(() => Objects(app, "MyRoom").Contains("(8 vertices"), Objects(app, "MyRoom"));
            }
        }

        [Fact]
        public void ItemCacheViewer_TabsListTheItemsAndLoadTheChosenOne()
        {
            using (App app = new App("ItemCacheViewer"))
            {
                // The viewer's tabs show an item count; clicking an item loads it into Frenbee.
                Assert.True(app.WaitFor("\"5 item(s)\""), app.Screen);
                app.Click("Tops 2");
                app.Until(() => Objects(app, "Frenbee").Contains("(4 vertices"), Objects(app, "Frenbee"));

                app.Click("background");
                Assert.True(app.WaitFor("\"2 item(s)\""), app.Screen);
                app.Click("Plain Stage");
                app.Until(() => Objects(app, "Frenbee").Contains("(8 vertices"), Objects(app, "Frenbee"));

                app.Click("animation");
                Assert.True(app.WaitFor("Button \"Dress\""), app.Screen);
            }
        }

        [Fact]
        public void CobittoTestScript_ClickReadsTheCbtxIntoMeshesAndWritesOneBack()
        {
            // The finally block removes the file the writing test creates in the working
            // directory, even when an assertion fails.
            try
            {
                using (App app = new App("CobittoTest"))
                {
                    // "mouse" is a click; each click makes the script read the cbtx once.
                    app.Do("mouse");
                    app.Until(() => Objects(app, "CobittoTest").Contains("models = 1"), app.Do("objects"));
                    // The model's mesh is drawn by a renderer of its own, and a second read adds another.
                    Assert.Equal(new[] { 6, 1 }, app.Inside(typeof(WorldTests), nameof(ModelMesh)));
                    app.Do("mouse");
                    // After the second read the script reports a count of 2 and an empty path, and
                    // two 6-vertex "Female Body" objects exist.
                    app.Until(() => Objects(app, "CobittoTest").Contains("test count = 2\\npath = \\n"), app.Do("objects"));
                    Assert.Equal(2, app.Do("objects").Split('\n').Count(l => l.StartsWith("Female Body: ") && l.Contains("MeshFilter(6 vertices")));

                    // The writing test is the scene's inspector setting.
                    app.Inside(typeof(WorldTests), nameof(SetWritingTest));
                    app.Do("mouse");
                    app.Until(() => Objects(app, "CobittoTest").Contains("created CBTX file"), app.Do("objects"));
                    // The written file is read back with an empty second argument; its first model
                    // must keep the 6 vertices.
                    Assert.Equal(6, CbtxZip.Load("cobitto.unity.cbtx", string.Empty).Models[0].Vertices.Count);
                }
            }
            finally
            {
                File.Delete("cobitto.unity.cbtx");
            }
        }

        static void SetWritingTest()
        {
            GameObject.Find("CobittoTest").GetComponent<CobittoTestScript>().IsWritingTest = true;
        }

        static int[] ModelMesh()
        {
            GameObject model = GameObject.Find("Female Body");
            return new[] { model.GetComponent<MeshFilter>().sharedMesh.vertices.Length, model.GetComponent<MeshRenderer>().materials.Length };
        }

        static Cbtx ReadPlaceholder(string type, string id)
        {
            // Opens cache/<type>/<id>.cosv/index.xml under the program's StreamingAssets, so it
            // must run through App.Inside.
            using (Stream xml = File.OpenRead(Path.Combine(UnityEngine.Application.streamingAssetsPath, "cache", type, id + ".cosv", "index.xml")))
            {
                return new CbtxReader().Read(xml, null, string.Empty);
            }
        }

        [Fact]
        public void PagedDocument_WithIndexBin_IsReadThroughWww()
        {
            // The folder is outside App's own folder; it is deleted only after the App is disposed
            // and only when the test passes.
            string folder = Path.Combine(Path.GetTempPath(), "cobitto-world", Guid.NewGuid().ToString("N"));
            using (App app = new App("Top"))
            {
                // ReadPaged only starts the read; PagedVertices stays 0 until the callback sets
                // paged.
                app.Inside(typeof(WorldTests), nameof(ReadPaged), folder);
                app.Until(() => (int)app.Inside(typeof(WorldTests), nameof(PagedVertices)) > 0, "not read");
                Assert.Equal(6, app.Inside(typeof(WorldTests), nameof(PagedVertices)));
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each load context has its own copy of this static, so tests running side by side do not
        /// share it.
        /// </summary>
        static Cbtx paged;

        // A part written with its buffers in index.bin, read as the loaders read cache documents.
        static void ReadPaged(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "part.cosv"));
            using (Stream xml = File.Create(Path.Combine(folder, "part.cosv", "index.xml")))
            {
                // WriteCbtx writes the XML into the stream and returns the buffer bytes, which are
                // saved as index.bin beside it.
                byte[] bin = CbtxZip.WriteCbtx(xml, ReadPlaceholder("aspect", MaleBody)).ToArray();
                Assert.NotEmpty(bin);
                File.WriteAllBytes(Path.Combine(folder, "part.cosv", "index.bin"), bin);
            }
            // TopScript hosts the read; the trailing "/" on the folder URI makes "part.cosv"
            // resolve inside the folder.
            PagedAssetsHelper.ReadPagedCbtx(GameObject.Find("Top").GetComponent<TopScript>(), new Uri(folder + "/").AbsoluteUri, "part.cosv", document => paged = document);
        }

        static int PagedVertices()
        {
            // 0 means the callback has not run yet.
            return paged == null ? 0 : paged.Models[0].Vertices.Count;
        }

        [Fact]
        public void MilerelImageView_PagesCallsShowTheImageReplaceTheThumbnailAndUpload()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cobitto-world", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Binding to port 0 and stopping gives a free port for the HttpListener, whose prefix
            // must end with "/".
            string upload = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/upload/";
            free.Stop();
            using (HttpListener listener = new HttpListener())
            using (App app = new App("MilerelImageView"))
            {
                listener.Prefixes.Add(upload);
                listener.Start();
                // "send" calls the named method on the object with the rest of the command as its
                // argument.
                app.Do("send MilerelImageView ShowText hello");
                Assert.Contains("GUIText(\"hello\")", Objects(app, "MilerelImageView"));

                app.Inside(typeof(WorldTests), nameof(WriteDocumentAndPng), folder);
                // "?face" names the image inside the document; the view shows it at its 3x2 size.
                app.Do("send MilerelImageView ShowDocumentImage " + new Uri(folder).AbsoluteUri + "?face");
                app.Until(() => Objects(app, "MilerelImageView").Contains("GUITexture(3x2)"), app.Do("objects"));

                app.Do("send MilerelImageView ReplaceThumbnail " + new Uri(Path.Combine(folder, "new.png")).AbsoluteUri);
                app.Until(() => Objects(app, "MilerelImageView").Contains("GUITexture(4x5)"), app.Do("objects"));
                // After the replacement, the thumbnail path shows the new 4x5 PNG.
                app.Do("send MilerelImageView ShowImage {images}/thumbnail");
                Assert.Contains("GUITexture(4x5)", Objects(app, "MilerelImageView"));

                app.Do("send MilerelImageView UploadDocument " + upload);
                // Blocks until the program posts; closing the response lets the program's upload
                // finish.
                HttpListenerContext received = listener.GetContext();
                string form = new StreamReader(received.Request.InputStream).ReadToEnd();
                received.Response.Close();
                Assert.Contains("name=Id", form);
                Assert.Contains("name=Xml; filename=index.xml", form);
                Assert.Contains("name=Bin; filename=index.bin", form);
                // The multipart form must carry the id, both document files and the thumbnail
                // path.
                Assert.Contains("{images}/thumbnail", form);
            }
            Directory.Delete(folder, true);
        }

        // A document with a 3x2 image "face" in index.xml and index.bin, and a 4x5 PNG.
        static void WriteDocumentAndPng(string folder)
        {
            Cbtx document = ReadPlaceholder("aspect", MaleBody);
            // 24 bytes hold 3x2 pixels at 4 bytes each for Rgba32.
            document.Images.Add(new Image { Name = "face", Width = 3, Height = 2, Format = Format.Rgba32, Data = new byte[24] });
            using (Stream xml = File.Create(Path.Combine(folder, "index.xml")))
            {
                File.WriteAllBytes(Path.Combine(folder, "index.bin"), CbtxZip.WriteCbtx(xml, document).ToArray());
            }
            Texture2D png = new Texture2D(4, 5);
            // 20 pixels fill the 4x5 texture.
            png.SetPixels32(new Color32[20]);
            File.WriteAllBytes(Path.Combine(folder, "new.png"), png.EncodeToPNG());
        }

        [Fact]
        public void Thumbnails_AndAspectSelectorBackground()
        {
            using (App app = new App("AspectSelector"))
            {
                app.Inside(typeof(WorldTests), nameof(StartThumbnails));
                app.Until(() => app.Inside(typeof(WorldTests), nameof(Thumbnails)) != null, "no thumbnail");
                // The background thumbnail loads at 150x150; Tops2's cached thumbnail decodes to
                // 2x2.
                Assert.Equal("150x150 2x2", app.Inside(typeof(WorldTests), nameof(Thumbnails)));
                app.Do("send AspectSelector SetBackground " + Stage);
                // The stage loads into Cobbito with 8 vertices.
                app.Until(() => Objects(app, "Cobbito").Contains("(8 vertices"), app.Do("objects"));
            }
        }

        static Texture2D thumbnail;

        static void StartThumbnails()
        {
            MonoBehaviour selector = GameObject.Find("AspectSelector").GetComponent<MonoBehaviour>();
            // AspectSelector's MonoBehaviour runs the coroutine; its callback sets the thumbnail
            // static.
            selector.StartCoroutine(Core.LoadThumbnailCoroutine("background", new DocumentLink { Id = new Guid(Stage) }, texture => thumbnail = texture));
        }

        static string Thumbnails()
        {
            if (thumbnail == null)
            {
                // Null tells Until the thumbnail has not arrived yet.
                return null;
            }
            using (Stream stream = File.OpenRead(Path.Combine(UnityEngine.Application.streamingAssetsPath, "cache", "aspect", Tops2 + ".cosv", "thumbnail")))
            {
                Texture2D cached = Core.LoadCachedThumbnailImage(stream).ToTexture2D();
                return thumbnail.width + "x" + thumbnail.height + " " + cached.width + "x" + cached.height;
            }
        }
    }
}
