using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.Cobitto;

public class CobittoTestScript : UnityEngine.MonoBehaviour
{

	public UnityEngine.Shader shader;

	private Cbtx document = Cbtx.CreateEmpty();
	private readonly Stopwatch stopwatch = new Stopwatch();

	// generation test or reading test
	public bool IsWritingTest;
 		
	// count
	int count;

	// display text
	public UnityEngine.GUIText text;

	// particle
	public UnityEngine.GameObject particle;
	public UnityEngine.Vector3 offset;

	// running
	public volatile bool running;

	/// <summary>
	/// Start
	/// </summary>
	void Start()
	{
		// find shader
		shader = UnityEngine.Shader.Find("Specular");
	}

	static readonly object locker = new object();

	/// <summary>
	/// Test
	/// </summary>
	void Test()
	{
		// count
		count++;

		// The lock serialises reading and writing of the shared document; the coroutines started
		// inside run later, outside the lock.
		lock (locker)
		{
			if (IsWritingTest)
			{
				WritingTest();
			}
			else
			{
				ReadingTest();
			}
		}
	}

	IEnumerator Load(String root, String path)
	{
		// WWW
		UnityEngine.WWW www = new UnityEngine.WWW(root + path);
		yield return www;

		using (MemoryStream stream = new MemoryStream(www.bytes))
		{
			// read CBTX, convert to CBT, enable dynamic bone.
			document = CbtxZip.ReadCbtx(stream, "index.xml", "index.bin", root, true);
		}
		www.Dispose();

		// update information.
		UpdateInfo(root, path, false);

		// coroutine
		StartCoroutine(Convert());
	}

	IEnumerator Convert()
	{
		// all models
		foreach (Model model in document.Models)
		{
			// create mesh
			UnityEngine.Mesh mesh = new UnityEngine.Mesh();
			{
				int count = 0;

				// name
				mesh.name = model.Name;

				// vertex data
				UnityEngine.Vector3[] vertices     = new UnityEngine.Vector3[model.Vertices.Count];
				UnityEngine.Vector3[] normals      = new UnityEngine.Vector3[model.Vertices.Count];
				UnityEngine.Vector2[] uv           = new UnityEngine.Vector2[model.Vertices.Count];
				UnityEngine.BoneWeight[] weights   = new UnityEngine.BoneWeight[model.Vertices.Count];
				UnityEngine.Matrix4x4[] bindPoses  = new UnityEngine.Matrix4x4[model.Bones.Count];

				// all vertices
				foreach (Vertex vertex in model.Vertices)
				{
					// position
					float px = vertex.Position.x;
					float py = vertex.Position.y;
					float pz = vertex.Position.z;
					vertices[count] = new UnityEngine.Vector3(px, py, pz);

					// normal
					float nx = vertex.Normal.x;
					float ny = vertex.Normal.y;
					float nz = vertex.Normal.z;
					normals[count] = new UnityEngine.Vector3(nx, ny, nz);

					// uv
					uv[count] = vertex.TextureCoordinate;

					// weight (the document stores three weights; the fourth stays 0)
					weights[count].boneIndex0 = vertex.BoneIndices.X;
					weights[count].boneIndex1 = vertex.BoneIndices.Y;
					weights[count].boneIndex2 = vertex.BoneIndices.Z;
					weights[count].boneIndex3 = vertex.BoneIndices.W;
					weights[count].weight0 = vertex.BoneWeights.x;
					weights[count].weight1 = vertex.BoneWeights.y;
					weights[count].weight2 = vertex.BoneWeights.z;

					count++;
				}
				// Reset so the same counter indexes bindPoses; each bone's slot matches its
				// position in model.Bones.
				count = 0;

				// indexFormat, before the vertices, which may be more than 16-bit indices reach
				mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

				// position, normal, uv
				mesh.vertices = vertices;
				mesh.normals = normals;
				mesh.uv = uv;

				// bindPoses
				foreach (Bone bone in model.Bones)
				{
					var bindPose = bone.BindPose.AsMatrix;
					// The Vector4 constructor arguments are columns, so m00, m10, m20, m30 form
					// the first column and the matrix keeps the same row/column layout as the
					// source bind pose.
					bindPoses[count] = new UnityEngine.Matrix4x4(
						new UnityEngine.Vector4(bindPose.m00, bindPose.m10, bindPose.m20, bindPose.m30),
						new UnityEngine.Vector4(bindPose.m01, bindPose.m11, bindPose.m21, bindPose.m31),
						new UnityEngine.Vector4(bindPose.m02, bindPose.m12, bindPose.m22, bindPose.m32),
						new UnityEngine.Vector4(bindPose.m03, bindPose.m13, bindPose.m23, bindPose.m33));
					count++;
				}

				// weight, bindPoses
				mesh.boneWeights = weights;
				mesh.bindposes = bindPoses;

				// true is costom normals, false is normal calculation with the face
				bool custom = true;
				// custom is fixed to true, so this branch never runs and the normals stored in the
				// archive are used as they are.
				if (!custom)
				{
					// calculate normal
					mesh.RecalculateNormals();
					mesh.RecalculateBounds();

					// convert
					normals = mesh.normals;

					// convert remap vertex
					for (int i = 0; i < model.Vertices.Count; i++)
					{
						model.Vertices[i].Normal = normals[i];
					}

					yield return null;
				}

				// sub meshes
				mesh.subMeshCount = model.Meshes.Count;
				int subMesh = -1;
				foreach (Mesh data in model.Meshes)
				{
					// write index
					int[] indices = new int[data.IndexCount];
					for (int i = 0; i < data.IndexCount; i++)
					{
						indices[i] = model.Indices[data.IndexStart + i];
					}

					// initialize
					subMesh++;
					// Each archive mesh becomes one submesh in order, so submesh n pairs with
					// materials[n] below.
					mesh.SetTriangles(indices, subMesh);
				}
			}

			// material
			UnityEngine.Material[] materials = new UnityEngine.Material[model.Meshes.Count];
			{
				int count = 0;
				foreach (Mesh data in model.Meshes)
				{
					Material m = data.Material;
					String path = null;
					if (m != null)
					{
						path = m.Texture;
						
						// web
						if (path != null)
						{
							// remove ".png" extension
							String extension = Path.GetExtension(path);
							// Replace removes every occurrence of the extension text, not only the
							// trailing one, because Resources.Load takes a path without its
							// extension; a path without one stays as it is.
							if (!String.IsNullOrEmpty(extension)) path = path.Replace(extension, "");
						}
					}

					// create and initialize
					materials[count] = new UnityEngine.Material(shader);
					if (m != null)
					{
						materials[count].SetColor("_Color", new UnityEngine.Color(m.DiffuseColor.x, m.DiffuseColor.y, m.DiffuseColor.z, m.Alpha));
					}
					if (path != null)
					{
						// If Resources.Load finds nothing, the cast yields null and the material
						// keeps no main texture.
						materials[count].SetTexture("_MainTex", (UnityEngine.Texture)UnityEngine.Resources.Load(path));
					}
					count++;
				}
			}

			// mesh renderer, on an object of the model's own that holds the mesh; repeated runs
			// keep adding disabled objects.
			UnityEngine.GameObject target = new UnityEngine.GameObject(model.Name);
			target.AddComponent<UnityEngine.MeshFilter>().sharedMesh = mesh;
			UnityEngine.MeshRenderer renderer = target.AddComponent<UnityEngine.MeshRenderer>();
			renderer.materials = materials;
			renderer.enabled = false;

			// initialize
			UnityEngine.Debug.Log(model.Bones.Count + " dynamic bones has been found.");
		}

		// Passing false stops the stopwatch and shows null path fields, so the elapsed time covers
		// loading plus conversion.
		UpdateInfo(null, null, false);
		yield return null;
	}

	/// <summary>
	/// Update information.
	/// </summary>
	/// <param name="root"></param>
	/// <param name="fileName"></param>
	void UpdateInfo(String root, String fileName, bool useFileInfo)
	{
		// false only refreshes the text; true also starts Convert, so the coroutine must not be
		// started again by the caller.
		if(!useFileInfo)
		{
			// stop
			stopwatch.Stop();

			// update
			text.text = String.Format(
				"\r\n" +
				"test count = {2}\r\n" +			
				"path = {3}\r\n" +	
				"file name = {4}\r\n" +	
				"models = {5}\r\n" +
				"elapsed time = {6} [sec]",
                null,
                null,
				count, 
				root, 
				fileName, 
				document.Models.Count,
				stopwatch.Elapsed.TotalSeconds);
		}
		else
		{
			// FileInfo here only builds a path object; the size and time fields are shown as
			// "N/A".
			FileInfo info = new FileInfo(root + fileName);
			
			// stop
			stopwatch.Stop();
			
			// updating
			text.text = String.Format(
				"read CBTX file size = {0} bytes\r\n" +
				"last write time = {1}\r\n" +
				"test count = {2}\r\n" +
				"path = {3}\r\n" +
				"file name = {4}\r\n" +	
				"models = {5}\r\n" +	
				"elapsed time = {6} [sec]",
				"N/A",
				"N/A",
				count, 
				root, 
				fileName, 
				document.Models.Count,
				stopwatch.Elapsed.TotalSeconds);

			// convert
			StartCoroutine(Convert());
		}
	}

	/// <summary>
	/// Reading test.
	/// </summary>
	void ReadingTest()
	{
		try
		{
			// start
			stopwatch.Reset();
			stopwatch.Start();

			String root;
			String path;

			// zip extracted assets directory on Android
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
			{
				// On Android StreamingAssets live inside the APK, which File cannot open, so the
				// archive is fetched through WWW with the jar: scheme.
				root = "jar:file://" + UnityEngine.Application.dataPath + "!/assets/";
				path = "cbt_female_3.cbtx";

				// start coroutine
				StartCoroutine(Load(root, path));

				// abort
				return;

				// windows
			}
			else
			{
				// Other platforms read StreamingAssets directly from the file system,
				// synchronously, before UpdateInfo.
				root = UnityEngine.Application.dataPath + "/StreamingAssets/";
				path = "cbt_female_3.cbtx";

				// read CBTX, convert to CBT, enable dynamic bone.
				using (FileStream stream = File.OpenRead(root + path))
				{
					document = CbtxZip.ReadCbtx(stream, "index.xml", "index.bin", root, true);
				}
			}

			// update information.
			UpdateInfo(root, path, true);
		}
		catch (Exception e)
		{
			// Any failure is shown on screen in place of the statistics.
			text.text = e.ToString();
		}
	}

	/// <summary>
	/// Writing test.
	/// </summary>
	void WritingTest()
	{
		try
		{
			// if target is android
			String path;
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
			{
				// Android writes to external storage; elsewhere the relative path lands in the
				// process's working directory.
				path = "/sdcard/cobitto.unity.cbtx";
			}
			else
			{
				path = "cobitto.unity.cbtx";
			}

			// file name
			document.Name = path;

			// create CBTX file
			using (FileStream stream = File.Create(path))
			{
				CbtxZip.WriteCbtx(stream, "index.xml", document, true, true, true, false);
			}

			// created path
			UnityEngine.Debug.Log(document.Name);
			text.text = "OK!";

			// output file info
			FileInfo info = new FileInfo(path);
			text.text = String.Format(
				"created CBTX file size = {0} bytes\n" +
				"last write time = {1}\n" +
				"test count = {2}",
				"N/A",
				"N/A",
				count);
		}
		catch (Exception e)
		{
			text.text = e.ToString();
		}
	}

	/// <summary>
	/// update
	/// </summary>
	void Update()
	{
		// left mouse button
		if (UnityEngine.Input.GetButtonDown("Fire1"))
		{
			// running ?
			if (running) return;
			// running guards against a second click while Test is still executing; it is reset in
			// the same frame, so it does not cover coroutines started by Test.
			running = true;

			// Cast a ray from the mouse cursor
			UnityEngine.Ray ray = UnityEngine.Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
			UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();

			// was hit
			if (UnityEngine.Physics.Raycast(ray, out hit))
			{
				// any spurious hits?
				if (hit.collider.gameObject == gameObject)
				{
					// particle
					if (particle != null)
					{
						UnityEngine.Object.Instantiate(particle, hit.point, transform.rotation);
					}

					// test
					Test();
				}
			}

			// stopped
			running = false;
		}
	}
}
