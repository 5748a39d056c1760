/*
 * Loads avatar documents and animation sequences from the streaming-assets folder, turns each
 * model into a Unity mesh, materials and bone hierarchy on this object, and plays the animation on
 * it every frame. Loading runs through coroutines started by Do: UpdateInfo runs Convert, which
 * builds the Unity objects and sets avatarDocument and player.Model, and then LogInfo. Update
 * drives UpdateInternal, which does nothing until cobittoAnimation and player.Model are set; after
 * that it advances the player, copies bone transforms onto the renderer's bones and writes morphed
 * vertex positions into the mesh. Initialize must run first so the shaders are found, the mesh
 * components exist and the player is wired to its samplers and sequencer. The static edge helpers
 * pick vertices that a morph moves and that lie off open mesh borders, and their normals are
 * rebuilt from neighbouring triangles when morphs change positions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Cyvanix.Cobitto;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Animation = Cyvanix.Cobitto.Animation;
using Avatar = Cyvanix.Cobitto.Avatar;
using Mesh = UnityEngine.Mesh;
using Material = UnityEngine.Material;

[ExecuteInEditMode]
public partial class CobittoLoaderScript : MonoBehaviour
{
	/// <summary>
	/// Reset and started by LoadAvatarDocument and stopped by LogInfo, so the logged time runs from
	/// the start of the load to the end of conversion.
	/// </summary>
	private readonly Stopwatch stopwatch = new Stopwatch();

	/// <summary>
	/// Document whose models are drawn and morphed. It starts empty and is replaced by Convert, or
	/// by the unpaged synchronous read in LoadAvatarDocument. ApplyMorphs and UpdateVertexNormals
	/// walk its Models.
	/// </summary>
	private Cbtx avatarDocument = Cbtx.CreateEmpty();

	/// <summary>
	/// Relative to the streaming-assets root. Load(type, id) overwrites it with a cache path.
	/// </summary>
	public string initialAvatarPath = "cbt_female_3.cbtx";

	/// <summary>
	/// Appended to the root and read through WWW, or through the paged reader once paged is set.
	/// </summary>
	public string sequencePath = "sequence.cbtx"; // file or URI 

	/// <summary>
	/// Set only by Load(type, id). Once true, later avatar and sequence loads go through
	/// PagedAssetsHelper instead of reading a whole zip.
	/// </summary>
	private bool paged;

	/// <summary>
	/// Holds the last unpaged sequence read. Only its first animation is played.
	/// </summary>
	private Cbtx sequenceDocument;

	public Shader defaultShader;

	public Shader unlitShader;

	/// <summary>
	/// Animation that UpdateInternal plays. While it is null, UpdateInternal returns at once.
	/// </summary>
	public Animation cobittoAnimation;

	private readonly AnimationSampler sampler = new AnimationSampler();

	private readonly MorphSampler morphSampler = new MorphSampler();

	private readonly AnimationSequencer sequencer = new AnimationSequencer();

	/// <summary>
	/// Initialize wires the sequencer and both samplers into it, and Convert gives it the model to
	/// pose.
	/// </summary>
	private readonly AnimationPlayer player = new AnimationPlayer();

	/// <summary>
	/// Passed to GetTextureFromMaterial for every material that Convert builds.
	/// </summary>
	private readonly RenderingContext context = new RenderingContext();

	/// <summary>
	/// Built in the constructor and bound to this component. Load(aspects) logs an error and stops
	/// if it is null.
	/// </summary>
	private readonly DocumentLoader loader;

	/// <summary>
	/// When this is true and vertexCorners exists, UpdateVertexNormals rebuilds normals from
	/// neighbouring triangles. Otherwise it restores each model's stored normals.
	/// </summary>
	public bool UseMorphNormals = true;

	/// <summary>
	/// Triangle index lists of the last converted model, one per submesh, kept so
	/// UpdateUnityMeshVisible can restore a submesh after hiding it.
	/// </summary>
	private int[][] meshTriangles;

	private CobittoLoaderScript()
		: base()
	{
		this.loader = new DocumentLoader(this);
	}

	/// <summary>
	/// Builds the relative cache path of a paged asset. For example, type "animation" gives
	/// "cache/animation/&lt;id&gt;.cosv", with the Guid in its default hyphenated form.
	/// </summary>
	public static string GetPagedPath(string type, Guid id)
	{
		return string.Format("cache/" + type + "/{0}.cosv", id);
	}

	/// <summary>
	/// Returns a URL root for WWW reads: the assets folder inside the APK on Android, otherwise a
	/// file URL to the streaming-assets folder. Both end in a slash, so a relative path can be
	/// appended directly.
	/// </summary>
	public static string GetStreamingAssetsPath()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			return "jar:file://" + Application.dataPath + "!/assets/";
		}
		else
		{
			return "file://" + Application.streamingAssetsPath + "/";
		}
	}
	
	/// <summary>
	/// Loads the specified aspects.
	/// </summary>
	/// <param name='aspects'>
	/// Aspects.
	/// </param>
	public void Load(List<DocumentLink> aspects)
	{
		// The root is used here only to pass on to UpdateInfo from the BuildModel callback.
		var root = GetStreamingAssetsPath();

		// Wraps the given model links in a fresh document holding one avatar with one aspect.
		var document = Cbtx.CreateEmpty();
		var aspect = new AvatarAspect
		{
			Models = aspects,
		};

		var avatar = new Avatar
		{
			Aspects = new List<AvatarAspect>
			{
				aspect,
			}
		};

		// Clearing after the null check leaves Avatars holding exactly this avatar, whatever
		// CreateEmpty put there.
		if(document.Avatars == null)
		{
			document.Avatars = new List<Avatar>(1);
		}
		document.Avatars.Clear();
		document.Avatars.Add(avatar);

		if(loader == null)
		{
			Debug.LogError("loader is null");
			return;
		}

		// BuildModel fills the document through the loader. The callback logs its argument and
		// then converts this same document through UpdateInfo, with useFileInfo false.
		AvatarBuilder.BuildModel(loader, document, new StringBuilder(),
		                        ex =>
								{
									Core.Log(ex);
									UpdateInfo(document, root, string.Empty, false);
		                        });
	}
	
	/// <summary>
	/// Switches to paged loading. Type "animation" loads a sequence from the cache path in a
	/// coroutine, and any other type loads an avatar from it.
	/// </summary>
	public void Load(String type, Guid id)
	{
		// Must be set before the loads below, because both branch on it.
		this.paged = true;
		if(type == "animation")
		{
			this.sequencePath = GetPagedPath(type, id);
			this.Do(LoadSequenceDocument(GetStreamingAssetsPath(), this.sequencePath));
		}
		else
		{
			this.initialAvatarPath = GetPagedPath(type, id);
			LoadAvatarDocument();
		}
	}
	
	/// <summary>
	/// Guid.Empty when no avatar document is held.
	/// </summary>
	public Guid Id
	{
		get
		{
			if (avatarDocument == null)
			{
				return Guid.Empty;
			}
			return avatarDocument.Id;
		}
	}
	
	void Start()
	{
		Initialize();
	}
	
	/// <summary>
	/// Can also be run from the inspector's context menu. It breaks into the debugger if either
	/// shader is missing, adds only the components the object lacks, wires the player and starts
	/// playback. It loads no document itself.
	/// </summary>
	[ContextMenu("Load Frenbee")]
	public void Initialize()
	{
		defaultShader = Shader.Find("Frenbee/Basic");
		if(defaultShader == null)
		{
			Debug.LogError("Frenbee/Basic shader not found.");
			Debug.DebugBreak();
		}

		unlitShader = Shader.Find("Frenbee/Unlit");
		if(unlitShader == null)
		{
			Debug.LogError("Frenbee/Unlit shader not found.");
			Debug.DebugBreak();
		}
		// Adds only the components the object lacks, so running Initialize twice adds no second
		// MeshFilter or SkinnedMeshRenderer.
		if(GetComponent<MeshFilter>() == null) gameObject.AddComponent(typeof(MeshFilter));
		if(GetComponent<SkinnedMeshRenderer>() == null) gameObject.AddComponent(typeof(SkinnedMeshRenderer));
		
		this.player.Sequencer = this.sequencer;
		this.player.AnimationSampler = this.sampler;
		this.player.MorphSampler = this.morphSampler;
		
		Load();
	}
	
	/// <summary>
	/// Only marks the player as playing. Nothing advances until UpdateInternal has both an
	/// animation and a model.
	/// </summary>
	void Load()
	{
		this.player.IsPlaying = true;
	}
	
	/// <summary>
	/// Wraps an IEnumerator as an IEnumerable, so UpdateInfoCoroutine can foreach over a nested
	/// coroutine and yield each of its steps inside the outer coroutine.
	/// </summary>
	IEnumerable Pass(IEnumerator e)
	{
		for(;;)
		{
			if(!e.MoveNext())
			{
				break;
			}
			
			yield return e.Current;
		}
	}
	
	/// <summary>
	/// Runs the enumerator as a Unity coroutine on this component.
	/// </summary>
	void Do(IEnumerator e)
	{
		StartCoroutine(e);
	}

	/// <summary>
	/// The callback takes the first animation of the result, so a result with no animations fails
	/// inside the callback.
	/// </summary>
	private void LoadPagedSequenceDocument(string root, string path)
	{
        PagedAssetsHelper.ReadPagedCbtx(this, root, path, result =>
        {
            this.cobittoAnimation = result.Animations[0];
            this.Log("animation = " + cobittoAnimation.Name);
        });
	}
	
	/// <summary>
	/// Coroutine. The paged route hands off to the callback-based reader and ends at once.
	/// Otherwise it downloads the zip, reads index.xml and index.bin from it, and plays its first
	/// animation.
	/// </summary>
	IEnumerator LoadSequenceDocument(string root, string path)
	{
		if(this.paged)
		{
			LoadPagedSequenceDocument(root, path);
		}
		else
		{
			Debug.Log("LoadSequenceDocument 0");
			
			var www = new WWW(root + path);
			yield return www;
			
			Debug.Log("LoadSequenceDocument 1");
			
			using(var stream = new MemoryStream(www.bytes))
			{
				this.sequenceDocument = CbtxZip.ReadCbtx(stream, "index.xml", "index.bin", root, true);
			}
			
			this.cobittoAnimation = this.sequenceDocument.Animations[0];
		}
	}
	
	/// <summary>
	/// Coroutine used for unpaged loads on Android. The jar: root is a URL rather than a file path,
	/// so it is read with WWW instead of File.OpenRead, and the result is then converted through
	/// UpdateInfo.
	/// </summary>
	IEnumerator Load(string root, string path)
	{
		var www = new WWW(root + path);
		yield return www;
		
		Cbtx document;
		using(var stream = new MemoryStream(www.bytes))
		{
			document = CbtxZip.ReadCbtx(stream, "index.xml", "index.bin", root, true);
		}
		
		this.UpdateInfo(document, root, path, false);

	}
	
	void OnSceneGUI()
	{
		Update();
	}
	
	/// <summary>
	/// ExecuteInEditMode makes this run in the editor as well, though there Unity calls it only
	/// when something in the scene changes.
	/// </summary>
	public void Update()
	{
		var elapsedTime = Time.deltaTime;
		
		UpdateInternal(elapsedTime);
	}

	/// <summary>
	/// The order of steps matters: the player advances first, its bone pose is copied to the Unity
	/// bones, the time wraps, and only then are morphs applied.
	/// </summary>
	public void UpdateInternal(float elapsedTime)
	{
		if(this.cobittoAnimation == null)
		{
			return;
		}
		
		player.AnimationSampler.Animation = this.cobittoAnimation;
		player.MorphSampler.Animation = this.cobittoAnimation;
		
		if(player.AnimationSampler.Animation == null)
		{
			return;
		}
		
		if(player.Model == null)
		{
			return;
		}

		player.Update(elapsedTime, elapsedTime);
		
		if(avatarDocument == null)
		{
			return;
		}

		this.UpdateUnityBones();
		
		// Wraps by subtracting one duration rather than resetting to zero, so any overshoot
		// carries into the next loop. For example, duration 2.0 and time 2.05 give 0.05. An
		// overshoot larger than a full duration is reduced by one duration per frame.
		if(player.Time >= player.AnimationSampler.Animation.Duration)
		{
			player.Time -= player.AnimationSampler.Animation.Duration;
		}
		
		ApplyMorphs();
	}
	
	/// <summary>
	/// Shows a submesh by restoring its saved triangles and hides it by passing null. Mesh i of the
	/// model maps to submesh i, so meshTriangles must come from Convert for this same model.
	/// </summary>
	void UpdateUnityMeshVisible(Model model)
	{
		var mesh = GetComponent<MeshFilter>().sharedMesh;
		for(int i = 0, count = model.Meshes.Count; i < count; i++)
		{
			var clothMesh = model.Meshes[i];

			if(clothMesh.VisibleHull && clothMesh.Visible)
			{
				mesh.SetTriangles(this.meshTriangles[i], i);
			}
			else
			{
				mesh.SetTriangles((int[])null, i);
			}
		}
	}

	/// <summary>
	/// Copies each model bone's current local rotation and translation onto the Unity transform at
	/// the same index. This needs bones[i] to match model.Bones[i], as Convert builds them, and the
	/// model to have at least as many bones as the array.
	/// </summary>
	static void UpdateUnityBones(Transform[] bones, Model model)
	{
		for(int i = 0; i < bones.Length; i++)
		{
			var bone = model.Bones[i];
			var trans = bone.Transform.Value;
			bones[i].localRotation = trans.Real;
			bones[i].localPosition = trans.AsMatrix.Translation();
		}
	}

	/// <summary>
	/// Uses the renderer's bone array set by Convert and the player's current model.
	/// </summary>
	void UpdateUnityBones()
	{
		var renderer = GetComponent<SkinnedMeshRenderer>();
		var bones = renderer.bones;
		UpdateUnityBones(bones, player.Model);
	}
	
	/// <summary>
	/// For each model, recomputes the morph positions and writes only the changed ones into the
	/// renderer's shared mesh. The mesh is reassigned and normals rebuilt only when at least one
	/// vertex moved, so still frames skip that work. Morph vertex i is written to mesh vertex i, so
	/// every model writes into the same mesh from index 0.
	/// </summary>
	public void ApplyMorphs()
	{
		avatarDocument.Models.ForEach(model =>
		{
			model.UpdateMorphs();
			
			var mesh = this.GetComponent<SkinnedMeshRenderer>().sharedMesh;
			var vertices = mesh.vertices;
			int count = 0;
			for(int i = 0, n = model.MorphVertices.Length; i < n; i++)
			{
				var v = model.MorphVertices[i];
				if(vertices[i] != v.Position)
				{
					vertices[i] = v.Position;
					count++;
				}
			}
			
			if(count > 0)
			{
				mesh.vertices = vertices;
				UpdateVertexNormals(mesh);
			}
		});
	}
	
	/// <summary>
	/// Coroutine that builds the mesh, materials and armature for each model in turn. Each model
	/// replaces the objects of the one before, so with several models only the last stays on the
	/// component. It yields a frame after the bones and player model are set, then derives bind
	/// poses from the bones' world matrices.
	/// </summary>
	IEnumerator Convert(Cbtx document)
	{
		
		// One dictionary keyed by Image is passed to every GetTextureFromMaterial call in this
		// conversion.
		var textures = new Dictionary<Image, Texture>();
		
		// Readies each model's bone order and morph positions, which playing and morphing use.
		document.Models.ForEach(model => { model.ValidateBones(); model.ValidateMorph(); });
		
		foreach(var model in document.Models)
		{
			var meshFilter = this.GetComponent<MeshFilter>();
			var mesh = meshFilter.sharedMesh;
			
			// Clears the triangles of the mesh being replaced, if any, before a new Mesh takes its
			// place.
			if(mesh != null)
			{
				mesh.triangles = new int[0];
			}
			
			mesh = new Mesh();
			mesh.name = "Cloth" + model.Name;
			
			var vertexCount = model.Vertices.Count;
			// Builds the corner lists for morph normals from this model's triangles before any
			// mesh data is set.
			this.ValidateVertexCorners(vertexCount, model.MeshTriangles, document);
			
			var vertices = new Vector3[vertexCount];
			var normals = new Vector3[vertexCount];
			var uvs = new Vector2[vertexCount];
			var boneWeights = new BoneWeight[vertexCount];
			
			// Copies vertex data index for index, so mesh vertex n is model vertex n. ApplyMorphs
			// and UpdateVertexNormals rely on this mapping.
			for(int n = 0; n < vertexCount; n++)
			{
				var v = model.Vertices[n];
				vertices[n] = v.Position;
				normals[n] = v.Normal;
				uvs[n] = v.TextureCoordinate;
				var bw = new BoneWeight();
				// The document stores three influences per vertex; Unity's fourth stays unused and
				// the weights are not renormalized.
				bw.boneIndex0 = v.BoneIndices.X;
				bw.weight0 = v.BoneWeights.x;
				bw.boneIndex1 = v.BoneIndices.Y;
				bw.weight1 = v.BoneWeights.y;
				bw.boneIndex2 = v.BoneIndices.Z;
				bw.weight2 = v.BoneWeights.z;
				boneWeights[n] = bw;
			}
			
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.uv = uvs;
			mesh.boneWeights = boneWeights;
			
			// triangles
			var triangles = model.MeshTriangles;
			
			// Saved for UpdateUnityMeshVisible, where each entry becomes the submesh of the same
			// index.
			this.meshTriangles = triangles;
			
			// One submesh per triangle list. materials[i] is drawn on submesh i, so this pairing
			// expects model.Meshes and MeshTriangles to line up by index.
			mesh.subMeshCount = triangles.Length;
			for(int i = 0, n = triangles.Length; i < n; i++)
			{
				mesh.SetTriangles(triangles[i], i);
			}
			
			meshFilter.sharedMesh = mesh;
			
			// materials
			
			var materials = new Material[model.Meshes.Count];
			
			for(int i = 0, n = model.Meshes.Count; i < n; i++)
			{
				var cm = model.Meshes[i];
				var texture = GetTextureFromMaterial(cm.Material, textures, this.context);
				
				// Unlit models get the unlit shader, and every other drawing style gets the
				// default shader.
				var material = new Material(model.DrawingStyle == DrawingStyle.Unlit ? this.unlitShader : this.defaultShader);
				{
					material.name = cm.Name;
					material.color = new Color(cm.Material.DiffuseColor.x, cm.Material.DiffuseColor.y, cm.Material.DiffuseColor.z, cm.Material.Alpha);
					material.mainTexture = texture;
					material.mainTextureOffset = document.RuntimePreference.TextureOffset.RGB;
					material.mainTextureScale = document.RuntimePreference.TextureScale.RGB;
					// The document has no per-mesh switch for animated transparency, so it stays off.
					material.SetFloat("_AllowTransparentAnimation", 0f);
					
					// A transparent document replaces the diffuse colour with white at the
					// document's opacity.
					if(document.RuntimePreference.IsTransparent)
					{
						material.color = new Color(1, 1, 1, document.RuntimePreference.Opacity);
					}
					
					if(this.defaultShader != null && material.shader == null)
					{
						Debug.LogError("material.shader is null");
					}
					
					// Any shader other than the two found in Initialize is replaced by the default
					// shader.
					if(material.shader != this.defaultShader && material.shader != this.unlitShader)
					{
						material.shader = this.defaultShader;
					}
					
					if(texture == null)
					{
						Debug.LogFormat("texture for material {0} is missing.", material);
					}
					materials[i] = material;
				}
			}
			
			var renderer = this.GetComponent<SkinnedMeshRenderer>();
			renderer.materials = materials;
			renderer.sharedMesh = mesh;
			
			// bounds
			var meanCenter = model.Vertices.Select(v => v.Position).Aggregate((v0, v1) => v0 + v1) / model.Vertices.Count;
			var max = model.Vertices.Select(v => v.Position).Aggregate((v0, v1) => Vector3.Max(v0, v1));
			var min = model.Vertices.Select(v => v.Position).Aggregate((v0, v1) => Vector3.Min(v0, v1));
			
			var meanBounds = new Bounds(meanCenter, 2 * Vector3.Max(max - meanCenter, meanCenter - min));
			var bounds = new Bounds();
			bounds.SetMinMax(min, max);
			
			Debug.LogFormat("bounds = {0}", bounds);
			Debug.LogFormat("Mean Bounds = {0}", meanBounds);
			
			// Only the mean-centred bounds are kept on the mesh. The min-max box is only logged.
			mesh.bounds = meanBounds;
			
			// Replaces the document normals set above with normals computed from the triangles.
			// UpdateVertexNormals later either rebuilds corner normals or copies the document
			// normals back.
			mesh.RecalculateNormals();
			
			// armature
			
			// bones
			
			var armature = this.transform.FindChild("Armature");
			if(armature != null)
			{
				// Destroys any armature left from an earlier conversion so only the new bones
				// remain.
				DestroyImmediate(armature.gameObject);
			}
			
			armature = new GameObject("Armature").transform;
			armature.parent = this.transform;
			
			var bones = new Transform[model.Bones.Count];
			// A parent must be created before its child, or its transform is missing and the
			// child is left outside the armature. The parent's index overwrites the loop key.
			foreach(var kv in model.Bones.ToIndexedKeyValuePairs())
			{
				var index = kv.Key;
				var bone = kv.Value;
				var childObject = new GameObject(bone.Names.Default);
				var childTransform = childObject.transform;
				// Stored before the parent check, so a bone whose parent is missing still gets a
				// transform. That transform stays at the scene root with no local pose applied.
				bones[index] = childTransform;
				if(bone.ParentIndex != -1)
				{
					index = bone.ParentIndex;
					if(index < 0 || index >= model.Bones.Count)
					{
						Core.LogWarning("Failed to get bone index: " + bone.ParentIndex + ", this element is = " + bone.Names.Default);
						continue;
					}
					var parentBone = model.Bones[index];
					var parentTransform = bones[index];
					if(parentTransform == null)
					{
						Core.LogWarning("Failed to get parent transform: " + parentBone.Names.Default + ", this element is = " + bone.Names.Default);
						continue;
					}
					childTransform.parent = parentTransform;
				}
				else
				{
					childTransform.parent = armature;
				}
				// The local pose is set after parenting, so it is relative to the parent bone or
				// to the armature.
				childTransform.localRotation = bone.Transform.Value.Real;
				childTransform.localPosition = bone.Transform.Position; 
			}
			
			// The document's bind-pose matrices, indexed like bones and combined below into
			// Unity's bind poses.
			var defaultMatrices = new Matrix4x4[model.Bones.Count];
			foreach(var kv in model.Bones.ToIndexedKeyValuePairs())
			{
				var index = kv.Key;
				var bone = kv.Value;
				defaultMatrices[index] = bone.BindPose.AsMatrix;
			}
			
			renderer.bones = bones;
			// From here the animation plays on this model and its bones drive the new transforms.
			this.avatarDocument = document;
			this.player.Model = model;
			yield return null;
			
			{
				var boneMatrices = new Matrix4x4[bones.Length];
				for(int i = 0; i < bones.Length; i++)
				{
					// renderer.bones and mesh.bindposes match by index, so bone i's bind pose
					// comes from defaultMatrices[i] and that bone's world matrix after the yielded
					// frame.
					boneMatrices[i] = defaultMatrices[i].inverse * bones[i].localToWorldMatrix;
				}
				mesh.bindposes = boneMatrices;
			}
			
			yield return null;
		}
		
		this.Log("converted");
	}

	/// <summary>
	/// Always returns true, which lets the catch blocks below log an exception and return without
	/// rethrowing.
	/// </summary>
	bool Log(string message)
	{
		Debug.Log(message);
		return true;
	}


	/// <summary>
	/// Starts one coroutine that converts the document and then logs load information, one after
	/// the other.
	/// </summary>
	void UpdateInfo(Cbtx document, string root, string fileName, bool useFileInfo)
	{
		Do(UpdateInfoCoroutine(document, root, fileName, useFileInfo));
	}
	
	IEnumerator UpdateInfoCoroutine(Cbtx document, string root, string fileName, bool useFileInfo)
	{
		foreach(var e in Pass(Convert(document)))
		{
			yield return e;
		}
		
		foreach(var e in Pass(LogInfo(root, fileName, useFileInfo)))
		{
			yield return e;
		}
	}
	
	IEnumerator LogInfo(string root, string fileName, bool useFileInfo)
	{
		// info
		if(!useFileInfo)
		{
			stopwatch.Stop();
			
			Log(string.Format(
				"\r\npath = {3}" +
				"\r\nfile name = {4}" +
				"\r\nmodels = {5}" +
				"\r\nelapsed time = {6} [sec]",
				null, 
				null,
				null,
				root,
				fileName,
				this.avatarDocument.Models.Count,
				this.stopwatch.Elapsed.TotalSeconds));
		}
		else
		{
			if(root.StartsWith("file://"))
			{
				root = root.Substring("file://".Length);
			}
			
			FileInfo info = null;
			info = new FileInfo(root + fileName);
			if(!info.Exists)
			{
				info = null;
			}
			
			stopwatch.Stop();
			Log(string.Format(
				"read CBTX file size = {0} bytes" +
				"\r\nlast write time = {1}" +
				"\r\npath = {3}" +
				"\r\nfile name = {4}" +
				"\r\nmodels = {5}" +
				"\r\nelapsed time = {6} [sec]",
				"N/A",
				"N/A",
				null,
				root,
				fileName,
				this.avatarDocument.Models.Count,
				this.stopwatch.Elapsed.TotalSeconds));
		}
		yield return null;
	}

	/// <summary>
	/// Reads a paged document stored as a folder: path/index.xml is streamed through PagedStream,
	/// path/index.bin is read whole, and CbtxReader combines the two with the root.
	/// </summary>
	public static Cbtx ReadPagedCbtx(string root, string fileName)
	{
		var path = root + fileName;
		
		using(var paged = new PagedStream(path + "/index.xml"))
		{
			var binMap = PagedStream.ReadAllBytes(path + "/index.bin");
			var reader = new CbtxReader();
			return reader.Read(paged, binMap, root);
		}
	}

	/// <summary>
	/// Has three routes. Unpaged on Android downloads through the Load coroutine. Paged reads
	/// through PagedAssetsHelper and converts in its callback. Unpaged elsewhere reads the zip
	/// synchronously into avatarDocument without calling UpdateInfo.
	/// </summary>
	void LoadAvatarDocument()
	{
		try
		{
			// Restarted here so that LogInfo reports the time from this call until conversion
			// ends.
			this.stopwatch.Reset();
			this.stopwatch.Start();
			if(!this.paged && Application.platform == RuntimePlatform.Android)
			{
				var root = "jar:file://" + Application.dataPath + "!/assets/";
				var fileName = this.initialAvatarPath;
				Do(Load(root, fileName));
			}
			else
			{
				var root = GetStreamingAssetsPath();
				var fileName = this.initialAvatarPath;
				if(this.paged)
				{
                    // The returned handle is kept in pagedCbtx, and conversion runs in the
                    // callback.
                    this.pagedCbtx = PagedAssetsHelper.ReadPagedCbtx(this, root, fileName, result =>
					{
						UpdateInfo(result, root, fileName, false);
					});
				}
				else
				{
					using(var unpaged = File.OpenRead(root + fileName))
					{
						avatarDocument = CbtxZip.ReadCbtx(unpaged, "index.xml", "index.bin", root, true);
					}
				}
			}
		}
		catch(Exception ex)
		{
			if(Log(ex.ToString()))
			{
				return;
			}
			throw;
		}
	}

	/// <summary>
	/// Sets the document's Name to a fixed path, writes avatarDocument there as a zip and logs the
	/// outcome. The path is on external storage on Android and in the working directory elsewhere.
	/// </summary>
	void WritingTest()
	{
		try
		{
			string path;
			if(Application.platform == RuntimePlatform.Android)
			{
				path = "/sdcard/cobitto.unity.cbtx";
			}
			else
			{
				path = "cobitto.unity.cbtx";
			}
			avatarDocument.Name = path;
			using(var s = File.Create(path))
			{
				CbtxZip.WriteCbtx(s, "index.xml", avatarDocument, true, true, true, false);
			}
			Debug.Log(this.avatarDocument.Name);
			Log("OK!");
			FileInfo info = new FileInfo(path);
			Log(string.Format("created CBTX file size = {0} bytes" +
				"\nlast write time = {1}",
				"N/A",
				"N/A"));
		}
		catch(Exception ex)
		{
			if(Log(ex.ToString()))
			{
				return;
			}
			throw;
		}
	}
	
	/// <summary>
	/// Returns the first model's name, or null when the document, its model list or that model is
	/// null, or when the list is empty.
	/// </summary>
	public string AvatarDocument
	{
		get
		{
			if(avatarDocument == null)
			{
				return null;
			}
			
			if(avatarDocument.Models == null)
			{
				return null;
			}
			
			if(avatarDocument.Models.Count == 0)
			{
				return null;
			}
			
			var model = avatarDocument.Models[0];
			if(model == null)
			{
				return null;
			}
			
			return model.Name;
		}
	}

	/// <summary>
	/// Corner lists of the vertices whose normals morphing rebuilds. Filled for each converted
	/// model by ValidateVertexCorners.
	/// </summary>
	private VertexCorners[] vertexCorners;

	/// <summary>
	/// Handle returned by the last paged avatar read.
	/// </summary>
	private PagedAssetsHelper.PagedCbtx pagedCbtx;

	/// <summary>
	/// Builds vertexCorners from the triangles. On any exception it logs and calls
	/// Debug.DebugBreak, and vertexCorners keeps whatever it held before.
	/// </summary>
	private void ValidateVertexCorners(int vertexCount, int[][] meshTriangles, Cbtx document)
	{
		try
		{
			this.vertexCorners = GetNonBoundaryVertexCorners(vertexCount, meshTriangles, document).ToArray();
			Core.Log("Vertex Corners: " + this.vertexCorners.Length);
		}
		catch(Exception ex)
		{
			Core.Log(ex);
			Debug.DebugBreak();
		}
	}

	private void UpdateVertexNormals(Mesh mesh)
	{
		// Morph normals rebuild the normal only at vertices listed in vertexCorners; every other
		// normal keeps its current value.
		// No corners are there when building them failed.
		if(this.UseMorphNormals && this.vertexCorners != null)
		{
			int n = mesh.subMeshCount;
			var vertices = mesh.vertices;
			var normals = mesh.normals;

			// Each entry rebuilds its centre's normal from the current morphed positions, writing
			// into the normals array in place.
			for(int i = 0; i < this.vertexCorners.Length; i++)
			{
				this.vertexCorners[i].ApplyNormal(vertices, normals);
			}

			mesh.normals = normals;
		}
		else
		{
			// Restores each model's document normals by index into the same mesh, replacing both
			// the recalculated normals and any earlier corner normals.
			avatarDocument.Models.ForEach(model =>
			{
				var normals = mesh.normals;
				
				for(int n = 0; n < model.Vertices.Count; n++)
				{
					normals[n] = model.Vertices[n].Normal;
				}

				mesh.normals = normals;
			});
		}
	}

	/// <summary>
	/// Marks every vertex that appears in a model's first Absolute morph, the reference morph that
	/// lists by vertex index every vertex the morphs move. Indices must be below vertexCount.
	/// </summary>
	public static bool[] GetMorphVertexFlags(int vertexCount, Cbtx document)
	{
		var result = new bool[vertexCount];

		document.Models.ForEach(model =>
		{
			// Find returns only the first Absolute morph. A model without one adds no flags, and
			// all models mark the same array.
			var shape = model.Morphs.Find(morph => morph.Style == MorphStyle.Absolute);
			if(shape != null)
			{
				shape.Vertices.ForEach(v =>
				{
					result[v.Index] = true;
				});
			}
		});

		return result;
	}

	/// <summary>
	/// An undirected pair of vertex indices. Equality and hashing come from EdgeEqualityComparer,
	/// not from the struct.
	/// </summary>
	public struct Edge
	{
		public int a, b;
	}

	/// <summary>
	/// Treats (a, b) and (b, a) as the same edge. XOR gives both orders the same hash; for example,
	/// (3, 5) and (5, 3) both hash to 6.
	/// </summary>
	public class EdgeEqualityComparer : IEqualityComparer<Edge>
	{
		public static readonly EdgeEqualityComparer Instance = new EdgeEqualityComparer();

		public bool Equals(Edge x, Edge y)
		{
			return x.a == y.a && x.b == y.b ||
					 x.b == y.a && x.a == y.b;
		}

		public int GetHashCode(Edge obj)
		{
			return obj.a ^ obj.b;
		}
	}

	/// <summary>
	/// When true, the corner and flag builders also log every triangle and a per-vertex map.
	/// </summary>
	public static bool DebugInfo = false;

	/// <summary>
	/// For one centre vertex, holds the other two corners of each triangle touching it, stored as
	/// consecutive pairs in the order AddCorners gives.
	/// </summary>
	public class VertexCorners
	{
		public int Center;

		public readonly List<int> Corners = new List<int>();

		/// <summary>
		/// Sums over each stored corner pair, then normalizes the total. For example, a centre at
		/// the origin with corners (1,0,0) and (0,1,0) adds (0,0,1) times π/2, giving (0,0,1). The
		/// pair order decides which side the face normal points to.
		/// </summary>
		public void GetNormal(Vector3[] vertices, out Vector3 result)
		{
			var center = vertices[this.Center];

			result = Vector3.zero;

			var n = this.Corners.Count;
			for(int i = 0; i < n; i += 2)
			{
				var v0 = vertices[this.Corners[i]] - center;
				var v1 = vertices[this.Corners[i + 1]] - center;

				v0.Normalize();
				v1.Normalize();
				
				// Each triangle adds its face normal weighted by its corner angle. The clamp to
				// [-1,1] keeps Acos defined for rounding past either end.
				result += Vector3.Cross(v0, v1).normalized * Mathf.Acos(Mathf.Clamp(Vector3.Dot(v0, v1), -1f, 1f));
			}

			result.Normalize();
		}

		/// <summary>
		/// Writes the result directly into normals at Center and leaves every other entry
		/// untouched.
		/// </summary>
		public void ApplyNormal(Vector3[] vertices, Vector3[] normals)
		{
			this.GetNormal(vertices, out normals[this.Center]);
		}

		public override string ToString()
		{
			var text = new StringBuilder();
			text.AppendFormat("VertexCorners {{ {0}: ", this.Center);
			this.Corners.ForEach(c => text.AppendFormat("{0}, ", c));
			text.Append("}");
			return text.ToString();
		}
	}

	/// <summary>
	/// Collects corner lists over all submeshes, then yields only the vertices flagged by
	/// GetNonBoundaryVertexFlags that have at least one corner pair. Flagged vertices with fewer
	/// than two corners are counted as errors and skipped. As an iterator, its final logging runs
	/// only once the sequence is fully enumerated, which ToArray in ValidateVertexCorners does.
	/// </summary>
	public static IEnumerable<VertexCorners> GetNonBoundaryVertexCorners(int vertexCount, int[][] meshTriangles, Cbtx document)
	{
		var nonBoundaryVertices = GetNonBoundaryVertexFlags(vertexCount, meshTriangles, document);

		var vertexCorners = new VertexCorners[vertexCount];
		for(int i = 0; i < vertexCorners.Length; i++)
		{
			vertexCorners[i] = new VertexCorners
			{
				Center = i,
			};
		}

		int n = meshTriangles.Length;
		int count = 0;

		var s = new System.Text.StringBuilder();

		for(int i = 0; i < n; i++)
		{
			var indices = meshTriangles[i];
			
			if(DebugInfo) s.AppendFormat("mesh[{0}] {{", i);
			// Triangles from all submeshes feed the same per-vertex lists, so a vertex shared by
			// two submeshes gets corners from both.
			for(int j = 0, m = indices.Length; j < m; j += 3)
			{
				AddCorners(vertexCorners,
					indices[j],
					indices[j + 1],
					indices[j + 2]);

				if(DebugInfo) s.AppendFormat("{0}-{1}-{2}, ", indices[j], indices[j + 1], indices[j + 2]);
				count++;
			}
			if(DebugInfo) s.AppendLine("}");
		}

		UnityEngine.Debug.Log(string.Format("corners {0} : {1}", count, s.ToString()));

		int errors = 0;
		int candidates = 0;
		for(int i = 0; i < vertexCorners.Length; i++)
		{
			if(nonBoundaryVertices[i])
			{
				candidates++;

				// Fewer than two corners means the vertex belongs to no triangle.
				if(vertexCorners[i].Corners.Count < 2)
				{
					errors++;
				}
				else
				{
					yield return vertexCorners[i];
				}
			}
		}

		if(errors > 0)
		{
			UnityEngine.Debug.LogError(string.Format("Invalid VertexCorners: {0} error(s) in {1} item(s).", errors, candidates));
			UnityEngine.Debug.Log(string.Format("Meshes: {0}", n));
		}
		else
		{
			UnityEngine.Debug.Log(string.Format("VertexCorners: {0} item(s).", candidates));
		}
	}
	
	/// <summary>
	/// For triangle a-b-c, each vertex gets the other two: b gets (a, c), c gets (b, a) and a gets
	/// (c, b). With these pairs, GetNormal's cross product points the same way at all three
	/// corners, opposite to cross(b - a, c - a).
	/// </summary>
	public static void AddCorners(VertexCorners[] vertices, int a, int b, int c)
	{
		vertices[b].Corners.Add(a);
		vertices[b].Corners.Add(c);
		vertices[c].Corners.Add(b);
		vertices[c].Corners.Add(a);
		vertices[a].Corners.Add(c);
		vertices[a].Corners.Add(b);
	}

	/// <summary>
	/// Starts from the morph-vertex flags and clears every vertex on a boundary edge. A vertex
	/// stays flagged only if a morph moves it and it lies off any open border.
	/// </summary>
	public static bool[] GetNonBoundaryVertexFlags(int vertexCount, int[][] meshTriangles, Cbtx document)
	{
		var flags = GetMorphVertexFlags(vertexCount, document);

		foreach(var b in GetVertices(GetBoundaryEdges(meshTriangles)))
		{
			flags[b] = false;
		}

		if(DebugInfo)
		{
			int count = 0;
			var s = new System.Text.StringBuilder();
			for(int i = 0; i < flags.Length; i++)
			{
				if(flags[i])
				{
					count++;
					s.Append("*");
				}
				else
				{
					s.Append("-");
				}
			}

			UnityEngine.Debug.Log(string.Format("GetNonBoundaryVertexFlags: non boundary {0} in {1} vertices. {2}", count, flags.Length, s.ToString()));
		}

		return flags;
	}

	/// <summary>
	/// The same boundary test without the morph filter. Except also drops duplicates, so each
	/// interior index is returned once, in ascending order.
	/// </summary>
	public static IEnumerable<int> GetNonBoundaryVertices(int vertexCount, int[][] meshTriangles)
	{
		return Enumerable.Range(0, vertexCount).Except(GetVertices(GetBoundaryEdges(meshTriangles)));
	}

	/// <summary>
	/// Yields both ends of each edge, so a vertex on several edges appears several times.
	/// </summary>
	public static IEnumerable<int> GetVertices(IEnumerable<Edge> edges)
	{
		foreach(var edge in edges)
		{
			yield return edge.a;
			yield return edge.b;
		}
	}

	/// <summary>
	/// A boundary edge belongs to exactly one triangle. Edges are counted across all submeshes with
	/// direction ignored. For example, triangles 0-1-2 and 2-1-3 share edge 1-2, leaving 0-1, 2-0,
	/// 1-3 and 3-2 as boundary edges. An edge used three times is not a boundary either.
	/// </summary>
	public static IEnumerable<Edge> GetBoundaryEdges(int[][] meshTriangles)
	{
		var edgeCounts = new Dictionary<Edge, int>(EdgeEqualityComparer.Instance);

		foreach(var edge in GetEdges(meshTriangles))
		{
			int v;
			edgeCounts[edge] = edgeCounts.TryGetValue(edge, out v) ? v + 1 : 1;
		}

		return edgeCounts.Where(v => v.Value == 1).Select(v => v.Key);
	}

	/// <summary>
	/// Yields the three edges of each triangle in winding order (a-b, b-c, c-a), across all
	/// submeshes.
	/// </summary>
	public static IEnumerable<Edge> GetEdges(int[][] meshTriangles)
	{
		int n = meshTriangles.Length;
		for(int i = 0; i < n; i++)
		{
			var indices = meshTriangles[i];
			
			for(int j = 0, m = indices.Length; j < m; j += 3)
			{
				yield return new Edge
				{
					a = indices[j + 0], 
					b = indices[j + 1],
				};

				yield return new Edge
				{
					a = indices[j + 1], 
					b = indices[j + 2],
				};

				yield return new Edge
				{
					a = indices[j + 2], 
					b = indices[j + 0],
				};
			}
		}
	}
}
