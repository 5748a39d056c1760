/*
 * Holds a skinned, morphable model and drives its per-frame pose. Its vertex and index lists are
 * shared by all meshes, and it also owns bones, morphs and inverse-kinematics groups.
 * ValidateBones must run before any bone update: it numbers the bones and lists them parent-first
 * in FlattenedBones, which UpdateBones walks to compose world and skin transforms, recomputing
 * only bones flagged invalid. ValidateMorph sizes MorphVertices, which UpdateMorphs then writes on
 * each call. Copy and Join bring in another model, shifting mesh ranges and binding hull layers to
 * the target document's hulls by name. DualQuaternion supplies the rigid bone transforms, and
 * Range describes a window of entities around a base item.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Cyvanix.Cobitto
{
	/// <summary>
	/// Its lists stay null unless set, for example by CreateEmpty; the constructor only turns
	/// inverse kinematics on.
	/// </summary>
	public class Model : SceneElement
	{
		public List<Mesh> Meshes {get; set;}
		public List<Morph> Morphs {get; set;}
		public List<Bone> Bones {get; set;}
		public List<InverseKinematicsGroup>	InverseKinematicsGroups {get; set;}
		public List<Vertex> Vertices {get; set;}
		public List<int> Indices {get; set;}

		/// <summary>
		/// Runtime switches are kept out of XML serialization; UpdateInverseKinematics returns at
		/// once when UseInverseKinematics is false.
		/// </summary>
		[XmlIgnoreAttribute]
		public bool UseInverseKinematics {get; set;}
		
		[XmlIgnoreAttribute]
		public InverseKinematicsUsage InverseKinematicsUsage {get; set;}
		
		public int NumberTriangles
		{
			get
			{
				// Null Indices count as no triangles, and integer division drops a partial
				// triangle, so 10 indices give 3.
				return	Indices != null ? Indices.Count / 3 : 0;
			}
		}

		public DrawingStyle		DrawingStyle {get; set;}

		/// <summary>
		/// The triangle indices of each mesh, in mesh order.
		/// </summary>
		public int[][] MeshTriangles
		{
			// Each mesh's IndexStart and IndexCount slice the shared Indices list. A mesh at 6
			// with count 9 yields entries 6 to 14, which is three triangles. A range past the end
			// makes GetRange throw.
			get {return Meshes.Select(mesh => Indices.GetRange(mesh.IndexStart, mesh.IndexCount).ToArray()).ToArray();}
		}

		public static Model CreateEmpty()
		{
			// Every list and HullStates start non-null and empty; MorphVertices stays unset until
			// ValidateMorph, and FlattenedBones stays empty until ValidateBones.
			return	new Model(){Meshes = new List<Mesh>(),
								Morphs = new List<Morph>(),
								Bones = new List<Bone>(),
								Vertices = new List<Vertex>(),
								Indices = new List<int>(),
								HullStates = new HullStates(),
								InverseKinematicsGroups = new List<InverseKinematicsGroup>()};
		}

		public HullStates HullStates {get; set;}
		
		public void	ValidateMeshes(RenderingContext context)
		{
			// Each mesh is validated against the context before its vertex range is refreshed from
			// this model.
			foreach(var mesh in Meshes)
			{
				mesh.Validate(context);
				mesh.UpdateVertexRange(this);
			}
		}

		public void	ValidateHullVisibles()
		{
			HullStates.Validate(this);
		}

		public void ValidateMorph()
		{
			// Holds one runtime entry per vertex, seeded with the base position. UpdateMorphs
			// indexes this array by vertex, so it must be rebuilt whenever Vertices changes
			// length.
			MorphVertices = new RuntimeMorphVertex[Vertices.Count];
			for(var i=0; i<MorphVertices.Length; i++)
			{
				MorphVertices[i].Position = Vertices[i].Position;
			}
		}

		public void Clear()
		{
			// Only these five lists are emptied; inverse-kinematics groups, HullStates,
			// FlattenedBones and MorphVertices keep their contents.
			Vertices.Clear();
			Indices.Clear();
			Bones.Clear();
			Morphs.Clear();
			Meshes.Clear();
		}

		public void  Copy(Cbtx targetDocument, Model source)
		{
			// Clearing first puts every source range at offset zero, which is why CopyMeshes gets
			// 0, 0. Bone is a reference type, so the added bones are the source's own objects, and
			// posing one model moves the other's bones.
			Clear();

			// Vertices, Indices
			Vertices.AddRange(source.Vertices);
			// Index values need no shift because Vertices was emptied first.
			Indices.AddRange(source.Indices);

			// Bones
			Bones.AddRange(source.Bones);

			// Model
			Name	= source.Name;

			// Transform
			Transform.Value		= source.Transform.Value;

			// Morphs
			Morphs.AddRange(Helper.Clone(source.Morphs));

			// Meshes
			CopyMeshes(targetDocument, source, 0, 0);
		}

		/// <summary>
		/// Adds a new Mesh per source mesh, with VertexStart and IndexStart shifted by the given
		/// offsets so the ranges point at where the source data now sits.
		/// </summary>
		void	CopyMeshes(Cbtx targetDocument, Model source, int vertexStart, int indexStart)
		{
			Meshes.AddRange(from mesh in source.Meshes
							select new Mesh()
							{
								Name = mesh.Name,
								Material = mesh.Material,
								VertexStart = mesh.VertexStart + vertexStart,
								VertexCount = mesh.VertexCount,
								IndexStart = mesh.IndexStart + indexStart,
								IndexCount = mesh.IndexCount,
								Visible = mesh.Visible,
								HullLayers = CloneHullLayers(targetDocument, mesh.HullLayers),
								ReceiveShadowEnabled = mesh.ReceiveShadowEnabled,
								VisibleHull	= mesh.VisibleHull
							});
		}

		/// <summary>
		/// Rebuilds hull layers against the target document, matching hulls by Name and adding a
		/// Hull when none matches. A hull added here is found by later layers of the same name, so
		/// each name maps to one hull. Level and Components are carried over as they are.
		/// </summary>
		public static List<HullLayer> CloneHullLayers(Cbtx targetDocument, List<HullLayer> source)
		{
			var instance	= new List<HullLayer>();

			foreach(var hullLayer in source)
			{
				var hull = targetDocument.Hulls.Find(item => item.Name == hullLayer.Name);
				if(hull == null)
				{
					targetDocument.Hulls.Add(hull = new Hull(){Name = hullLayer.Name});
				}

				instance.Add(new HullLayer(){Hull = hull,
											Level = hullLayer.Level,
											Components = hullLayer.Components});
			}

			return	instance;
		}

		/// <summary>
		/// Appends source after this model's data. Example: with 100 vertices and 300 indices
		/// present, a source index 5 becomes 105, and a source mesh at IndexStart 0 moves to 300.
		/// </summary>
		public void  Join(Cbtx targetDocument, Model source)
		{
			// Both offsets must be read before anything is appended.
			var	vertexStart = Vertices.Count;
			var indexStart	= Indices.Count;

			// Vertices
			Vertices.AddRange(source.Vertices);

			// Morphs
			var morphAbsolute		= Morphs.Find(item => item.Style == MorphStyle.Absolute);
			// The offset for non-absolute morphs is read before any source entries join the
			// absolute morph. Their vertex indices point into that morph's list, so with 40
			// existing entries a source index 3 becomes 43.
			var morphVertexStart	= morphAbsolute == null ? 0 : morphAbsolute.Vertices.Count;

			source.Morphs.ForEach(morph =>
			{
				// Absolute morph vertices index model vertices and shift by vertexStart; all
				// others shift by morphVertexStart.
				var vertexStart0	= morph.Style == MorphStyle.Absolute ? vertexStart : morphVertexStart;
				// A morph with equal Names is extended in place. A style clash throws, and by then
				// the vertices and earlier morphs are already appended.
				var morph1			= Morphs.Find(item => item.Names == morph.Names);
				if(morph1 == null)
				{
					Morphs.Add(new Morph(){
											Names = morph.Names,
											Style = morph.Style,
											Weight = morph.Weight,
											Vertices = morph.Vertices.Select(c => new MorphVertex()
												{Index = c.Index + vertexStart0,
												Position = c.Position}).ToList()
										  });
				}
				else
				{
					if(morph1.Style != morph.Style)
					{
						throw new Exception("2 morph styles not matched.");
					}

					morph1.Vertices.AddRange(morph.Vertices.Select(c => new MorphVertex(){Index = c.Index + vertexStart0, Position = c.Position}));
				}
			});

			// Indices
			Indices.AddRange(from index in source.Indices
							 select (index + vertexStart));

			// Meshes
			CopyMeshes(targetDocument, source, vertexStart, indexStart);
		}

		/// <summary>
		/// Returns each bone to its bind pose. Roots take BindPose as is, and children get it
		/// premultiplied by the parent's InverseBindPose. Every bone is flagged invalid, so
		/// UpdateBones recomputes all world and skin transforms.
		/// </summary>
		public void ResetBones()
		{
			foreach(var bone in Bones)
			{
				bone.Transform.Value = bone.ParentIndex < 0 ? bone.BindPose : Bones[bone.ParentIndex].InverseBindPose.Value * bone.BindPose;
				bone.ValidWorldTransform = false;
			}
			UpdateBones();
		}

		/// <summary>
		/// Holds the runtime morph results, indexed by model vertex; ValidateMorph allocates them.
		/// </summary>
		[XmlIgnoreAttribute]
		public RuntimeMorphVertex[] MorphVertices {get; protected set;}

		/// <summary>
		/// Holds the parent-first bone order that ValidateBones fills. Until then it is empty, so
		/// UpdateBones and UpdateSkinTransforms do nothing.
		/// </summary>
		List<Bone> flattenedBones = new List<Bone>();

		public	Model()
		{
			// CreateEmpty also goes through this constructor, so its models start with inverse
			// kinematics on.
			UseInverseKinematics = true;
		}

		#region MovementController support

		/// <summary>
		/// Update morph vertex positions.
		/// </summary>
		/// <returns>computational complexity</returns>
		public int	UpdateMorphs()
		{
			var count	= 0;

			// First morph (Reference morph)
			var firstMorph	= Morphs.FirstOrDefault();
			// The first morph resets its listed vertices to absolute positions; vertices it does
			// not list keep whatever the array already held.
			if(firstMorph != null)
			{
				firstMorph.Vertices.ForEach(vertex =>
				{
					MorphVertices[vertex.Index].Position = vertex.Position.Value;
				});
			}

			// Subsequent morphs (Weighted morph)
			for(var i=1; i<Morphs.Count; i++)
			{
				var morph	= Morphs[i];
				// Zero-weight morphs are skipped, so they add nothing to the returned count.
				if(morph.Weight == 0f)
				{
					continue;
				}

				Vector3 result;
				morph.Vertices.ForEach(vertex =>
				{
					// A weighted morph's vertex Index points into the first morph's vertex list,
					// which names the model vertex. Example: with weight 0.5, Index 2 whose
					// first-morph entry names vertex 17, and an offset of (0, 2, 0), vertex 17
					// gains (0, 1, 0).
					var index = Morphs[0].Vertices[vertex.Index].Index;
					Helper.Multiply(ref vertex.Position.Value, morph.Weight, out result);
					Helper.Add(ref MorphVertices[index].Position, ref result, out MorphVertices[index].Position);
					count++;
				});
			}
			// The count is the number of weighted additions; first-morph writes are not counted.
			return	count;
		}

		public void	ResetInverseKinematics()
		{
			foreach(var group in InverseKinematicsGroups)
			{
				group.ResetInverseKinematics(this);
			}
		}

		public void	UpdateInverseKinematics(InverseKinematicsUsage usage)
		{
			if(UseInverseKinematics == false)
			{
				return	;
			}

			foreach(var group in InverseKinematicsGroups)
			{
				// Only groups whose Usage matches run, in list order, so each usage is a separate
				// pass.
				if(group.Usage != usage)
				{
					continue;
				}

				group.UpdateInverseKinematics(this);
			}
		}

		/// <summary>
		/// Takes a snapshot of the local transforms for LimitBonesMovement to measure against.
		/// Calling it between a pose change and the limit would erase the change being limited.
		/// </summary>
		public void	UpdatePreviousTransforms()
		{
			if(Bones == null)
			{
				return	;
			}
			foreach(var bone in Bones)
			{
				bone.PreviousTransform.Value = bone.Transform.Value;
			}
		}

		/// <summary>
		/// Limits the bones movement.
		/// </summary>
		/// <param name="boneSpeedLimitPerFrame">Bone linear speed limit per frame in meter unit.(e.g. 0.1)</param>
		/// <param name="boneAngleChangeLimitPerFrame">Bone angle change limit per frame in degrees.(e.g. 5)</param>
		public  void	LimitBonesMovement(float boneSpeedLimitPerFrame, float boneAngleChangeLimitPerFrame)
		{
			DualQuaternion	bt;
			Matrix4x4		bm;
			Vector3			axis, translation;
			float			angle, speed;
			Quaternion		newRotation;
			foreach(var bone in Bones)
			{
				// bone.Transform relative to previous one.
				DualQuaternion.Invert(ref bone.PreviousTransform.Value, out bt);
				DualQuaternion.Multiply(ref bt, ref bone.Transform.Value, out bt);
				// The matrix form supplies the translation of the change; the real part supplies
				// its axis and angle.
				Helper.CreateMatrixFromDualQuaternion(ref bt, out bm);
				Helper.GetAxisAngle(ref bt.Real, out axis, out angle);

				// The angle is clamped to the limit. At or past the limit, the rotation is rebuilt
				// about the same axis; otherwise the change's own rotation is kept. Example: limit
				// 5 and angle 12 give 5.
				angle				= Helper.Clamp(angle, -boneAngleChangeLimitPerFrame, boneAngleChangeLimitPerFrame);
				if(angle <= -boneAngleChangeLimitPerFrame || angle >= boneAngleChangeLimitPerFrame)
				{
					QuaternionHelper.CreateFromAxisAngle(ref axis, angle, out newRotation);
				}
				else
				{
					newRotation = bt.Real;
				}

				translation			= Helper.Translation (bm);
				// A translation longer than the limit is scaled to exactly the limit: limit 0.1
				// and (0.3, 0, 0) give (0.1, 0, 0). The speed > 0 check keeps a zero vector from
				// being normalized, which happens when the limit is 0.
				speed				= Helper.Clamp(Helper.Length(translation), 0f, boneSpeedLimitPerFrame);
				if(speed >= boneSpeedLimitPerFrame)
				{
					if(speed > 0f)
					{
						translation.Normalize();
					}
					translation			*= speed;
				}

				// Correct the bone.Transform.
				bt				= DualQuaternion.CreateFromRotationPosition(newRotation, translation);
				// The clamped change is reapplied on top of PreviousTransform. Flagging the bone
				// invalid makes UpdateBones refresh it and its descendants.
				DualQuaternion.Multiply(ref bone.PreviousTransform.Value, ref bt, out bone.Transform.Value);
				bone.ValidWorldTransform = false;
			}

			UpdateBones();
		}

		public void UpdateSkinTransforms()
		{
			// Rebuilds skin transforms from the current world transforms only; it does not refresh
			// the world transforms themselves.
			foreach(var bone in FlattenedBones)
			{
				DualQuaternion.Multiply(ref bone.WorldTransform.Value, ref bone.InverseBindPose.Value, out bone.SkinTransform.Value);
			}
		}

		public void	UpdateBones()
		{
			foreach(var bone in FlattenedBones)
			{
				// A bone whose parent index fails the range check is treated as a root: its world
				// transform is its local Transform.
				if(Helper.HasInRange(Bones, bone.ParentIndex) == false)
				{
					if(bone.ValidWorldTransform == false)
					{
						bone.WorldTransform.Value = bone.Transform.Value;
						DualQuaternion.Multiply(ref bone.WorldTransform.Value, ref bone.InverseBindPose.Value, out bone.SkinTransform.Value);
					}
					continue;
				}

				var parent				= Bones[bone.ParentIndex];
				// Parents come first in flattened order, so a parent recomputed in this pass still
				// reads false here and forces its children to recompute.
				bone.ValidWorldTransform &= parent.ValidWorldTransform;
				if(bone.ValidWorldTransform == false)
				{
					DualQuaternion.Multiply(ref parent.WorldTransform.Value, ref bone.Transform.Value, out bone.WorldTransform.Value);
					DualQuaternion.Multiply(ref bone.WorldTransform.Value, ref bone.InverseBindPose.Value, out bone.SkinTransform.Value);
				}
			}

			// Flags become true only after the whole pass. Setting them in the first loop would
			// let children of a just-recomputed parent skip their update.
			foreach(var bone in FlattenedBones)
			{
				bone.ValidWorldTransform = true;
			}
		}

		/// <summary>
		/// Works depth-first: it adds the bone, then each child in Bones order with its own
		/// subtree, so every parent precedes its descendants. Each call scans every bone, so n
		/// bones cost about n squared checks.
		/// </summary>
		void AddBone(Bone bone)
		{
			FlattenedBones.Add(bone);

			for(int i=0; i<Bones.Count; i++)
			{
				if(bone.Index == Bones[i].ParentIndex)
				{
					AddBone(Bones[i]);
				}
			}
		}

		public void	ValidateBones()
		{
			for(int i=0; i<Bones.Count; i++)
			{
				// Index must match list position before flattening, because AddBone finds children
				// by comparing Index with ParentIndex.
				Bones[i].Index = i;
			}

			FlattenedBones.Clear();
			for(int i=0; i<Bones.Count; i++)
			{
				// Only bones with ParentIndex -1 start a subtree. A bone not reachable from one of
				// them is left out of FlattenedBones and is never updated.
				if(Bones[i].ParentIndex != -1)
				{
					continue;
				}
				AddBone(Bones[i]);
			}

			for(int i=0; i<Bones.Count; i++)
			{
				Bones[i].Validate();
			}
		}

		public List<Bone> FlattenedBones
		{
			get {return flattenedBones;}
			protected set {flattenedBones = value;}
		}

		#endregion
	}

	#region DualQuaternion

	/// <summary>
	/// Stores a rigid transform as a pair of quaternions: Real holds the rotation, and Dual holds
	/// half the translation times the rotation. Multiply composes right to left, so a × b applies b
	/// first, which is how UpdateBones puts a parent over a child.
	/// </summary>
	public struct DualQuaternion
    {
		#region Fields

		/// <summary>
		/// Represents no rotation and no translation.
		/// </summary>
		public static DualQuaternion Identity = new DualQuaternion(0, 0, 0, 1, 0, 0, 0, 0);

		public Quaternion Real;

		public Quaternion Dual;

		#endregion

		public static DualQuaternion CreateFromPosition(Vector3 position)
		{
			DualQuaternion instance;

			instance.Real = QuaternionHelper.Identity;
			// Example: position (2, 0, 0) gives Dual (1, 0, 0, 0).
			instance.Dual = new Quaternion(0.5f * position.x, 0.5f * position.y, 0.5f * position.z, 0.0f);
			return instance;
		}
		public static DualQuaternion CreateFromRotation(Quaternion rotation)
		{
			DualQuaternion instance;

			instance.Real	= rotation;
			instance.Dual	= new Quaternion(0f, 0f, 0f, 0f);
			return instance;
		}
	    public static DualQuaternion	CreateFromRotationPosition(Quaternion rotation, Vector3 position)
		{
			DualQuaternion instance;

			instance.Real = rotation;
			// Dual is 0.5 × t × rotation, where t is the pure quaternion (x, y, z, 0), so the
			// translation acts after the rotation.
			instance.Dual = new Quaternion(
				0.5f *	(position.x * rotation.w + position.y * rotation.z - position.z * rotation.y),
				0.5f *	(-position.x * rotation.z + position.y * rotation.w + position.z * rotation.x),
				0.5f *	( position.x * rotation.y - position.y * rotation.x + position.z * rotation.w),
				-0.5f *	(position.x * rotation.x + position.y * rotation.y + position.z * rotation.z));
			return instance;
		}
		public static DualQuaternion CreateFromAxisAnglePosition(Vector3 axis, float angle, Vector3 position)
		{
			// A zero axis yields the identity rotation instead of a quaternion built from an axis
			// with no direction.
			return CreateFromRotationPosition(Helper.LengthSquared(axis) == 0f ? QuaternionHelper.Identity : QuaternionHelper.CreateFromAxisAngle(axis, angle), position);
		}

		#region Multiply
		
		public static void	Multiply(ref DualQuaternion a, ref DualQuaternion b, out DualQuaternion result)
		{
			// The real part is a.Real × b.Real and the dual part is a.Real × b.Dual + a.Dual ×
			// b.Real, all as Hamilton products.
			result = new DualQuaternion(
				a.Real.w * b.Real.x + a.Real.x * b.Real.w + a.Real.y * b.Real.z - a.Real.z * b.Real.y,
				a.Real.w * b.Real.y + a.Real.y * b.Real.w + a.Real.z * b.Real.x - a.Real.x * b.Real.z,
				a.Real.w * b.Real.z + a.Real.z * b.Real.w + a.Real.x * b.Real.y - a.Real.y * b.Real.x,
				a.Real.w * b.Real.w - a.Real.x * b.Real.x - a.Real.y * b.Real.y - a.Real.z * b.Real.z,
				a.Real.w * b.Dual.x + a.Real.x * b.Dual.w + a.Real.y * b.Dual.z - a.Real.z * b.Dual.y + a.Dual.w * b.Real.x + a.Dual.x * b.Real.w + a.Dual.y * b.Real.z - a.Dual.z * b.Real.y,
				a.Real.w * b.Dual.y + a.Real.y * b.Dual.w + a.Real.z * b.Dual.x - a.Real.x * b.Dual.z + a.Dual.w * b.Real.y + a.Dual.y * b.Real.w + a.Dual.z * b.Real.x - a.Dual.x * b.Real.z,
				a.Real.w * b.Dual.z + a.Real.z * b.Dual.w + a.Real.x * b.Dual.y - a.Real.y * b.Dual.x + a.Dual.w * b.Real.z + a.Dual.z * b.Real.w + a.Dual.x * b.Real.y - a.Dual.y * b.Real.x,
				a.Real.w * b.Dual.w - a.Real.x * b.Dual.x - a.Real.y * b.Dual.y - a.Real.z * b.Dual.z + a.Dual.w * b.Real.w - a.Dual.x * b.Real.x - a.Dual.y * b.Real.y - a.Dual.z * b.Real.z);
		}
		public static void	Multiply(ref DualQuaternion a, ref DualQuaternion b, ref DualQuaternion c, out DualQuaternion result)
		{
			DualQuaternion temp;
			// The chained overloads multiply left to right: (a × b) × c, and so on.
			Multiply(ref a, ref b, out temp);
			Multiply(ref temp, ref c, out result);
		}
		public static void	Multiply(ref DualQuaternion a, ref DualQuaternion b, ref DualQuaternion c, ref DualQuaternion d, out DualQuaternion result)
		{
			DualQuaternion temp;
			Multiply(ref a, ref b, out temp);
			Multiply(ref temp, ref c, out temp);
			Multiply(ref temp, ref d, out result);
		}
		public static void	Multiply(ref DualQuaternion a, ref DualQuaternion b, ref DualQuaternion c, ref DualQuaternion d, ref DualQuaternion e, out DualQuaternion result)
		{
			DualQuaternion temp;
			Multiply(ref a, ref b, out temp);
			Multiply(ref temp, ref c, out temp);
			Multiply(ref temp, ref d, out temp);
			Multiply(ref temp, ref e, out result);
		}
		public static void Multiply(ref DualQuaternion a, ref DualQuaternion b, ref DualQuaternion c, ref DualQuaternion d, ref DualQuaternion e, ref DualQuaternion f, out DualQuaternion result)
		{
			DualQuaternion temp;
			Multiply(ref a, ref b, out temp);
			Multiply(ref temp, ref c, out temp);
			Multiply(ref temp, ref d, out temp);
			Multiply(ref temp, ref e, out temp);
			Multiply(ref temp, ref f, out result);
		}

		public static DualQuaternion operator *(Quaternion a, DualQuaternion b)
		{
			DualQuaternion result;
			// The quaternion is lifted to a rotation-only dual quaternion before multiplying.
			var ra = CreateFromRotation(a);
			Multiply(ref ra, ref b, out result);
			return result;
		}
		public static DualQuaternion operator *(DualQuaternion a, Quaternion b)
		{
			DualQuaternion result;
			DualQuaternion rb = CreateFromRotation(b);
			Multiply(ref a, ref rb, out result);
			return result;
		}
		public static DualQuaternion operator *(DualQuaternion a, DualQuaternion b)
		{
			DualQuaternion result;
			Multiply(ref a, ref b, out result);
			return result;
		}

		#endregion
		#region Invert    

		public static DualQuaternion operator ~(DualQuaternion a)
		{
			DualQuaternion result;
			Invert(ref a, out result);
			return result;
		}
		public static void	Invert(ref DualQuaternion a, out DualQuaternion result)
		{
			// The real part's squared length divides, so it must be nonzero; non-unit values are
			// handled. Example: the pure rotation (0, 0, 0, 2) with zero Dual gives product 0 and
			// factor 0, and inverts to (0, 0, 0, 0.5).
			var invLengthSquared = 1f / Helper.LengthSquared(a.Real);
			float product;
			Helper.Dot(ref a.Real, ref a.Dual, out product);
			// This term removes any real-dual overlap. It is zero when Real is unit and Dual comes
			// from CreateFromRotationPosition, so the inverse is then the plain conjugate.
			var factor = -2.0f * product * invLengthSquared * invLengthSquared;
			result = new DualQuaternion(
				-a.Real.x * invLengthSquared,
				-a.Real.y * invLengthSquared,
				-a.Real.z * invLengthSquared,
				a.Real.w * invLengthSquared,
				-a.Dual.x * invLengthSquared - a.Real.x * factor,
				-a.Dual.y * invLengthSquared - a.Real.y * factor,
				-a.Dual.z * invLengthSquared - a.Real.z * factor,
				a.Dual.w * invLengthSquared + a.Real.w * factor);
		}

		#endregion
		
		public DualQuaternion(float rx, float ry, float rz, float rw, float dx, float dy, float dz, float dw)
		{
			this.Real.x = rx;
			this.Real.y = ry;
			this.Real.z = rz;
			this.Real.w = rw;
			this.Dual.x = dx;
			this.Dual.y = dy;
			this.Dual.z = dz;
			this.Dual.w = dw;
		}

		#region Slerp

		public static void	Slerp(ref DualQuaternion a, ref DualQuaternion b, float amount, out DualQuaternion result)
		{
			float dot;
			Helper.Dot(ref a.Real, ref b.Real, out dot);
			// q and -q are the same rotation; flipping b when the dot product is negative keeps
			// the slerp on the shorter arc.
			if(dot < 0f)
			{
				Quaternion temp;
				Helper.Negate(ref b.Real, out temp);
				Helper.Slerp(ref a.Real, ref temp, amount, out result.Real);
			}
			else
			{
				Helper.Slerp(ref a.Real, ref b.Real, amount, out result.Real);
			}

			Matrix4x4 ma, mb;
			Helper.CreateMatrixFromDualQuaternion(ref a, out ma);
			Helper.CreateMatrixFromDualQuaternion(ref b, out mb);
			// The translations are read from matrix form, interpolated linearly, then recombined
			// with the slerped rotation.
			Vector3 trA = Helper.Translation(ma);
			Vector3 trB	= Helper.Translation(mb);
			
			Vector3 trLerp;
			Helper.Lerp(ref trA, ref trB, amount, out trLerp);

			result = CreateFromRotationPosition(result.Real, trLerp);
		}

		#endregion
		
		public override string ToString()
		{
			return string.Format("({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00}) + e({4:0.00}, {5:0.00}, {6:0.00}, {7:0.00})", Real.x, Real.y, Real.z, Real.w, Dual.x, Dual.y, Dual.z, Dual.w);
		}

		#region Convert

		public	Matrix4x4	AsMatrix
		{
			get
			{
				Matrix4x4 value;
				Helper.CreateMatrixFromDualQuaternion(ref this, out value);
				return	value;
			}
		}
		public static DualQuaternion	CreateFromMatrix(Matrix4x4 value)
		{
			Quaternion rotation;
			QuaternionHelper.CreateFromRotationMatrix(ref value, out rotation);
			return CreateFromRotationPosition(rotation, Helper.Translation(value));
		}
		public static DualQuaternion	CreateFromToRotation(Vector3 from, Vector3 to)
		{
			// A zero-length input has no direction, so the identity is returned.
			if(Helper.LengthSquared(from) == 0f || Helper.LengthSquared(to) == 0f)
			{
				return	Identity;
			}

			from.Normalize();
			to.Normalize();
			
			Vector3	axis;
			Helper.Cross(ref from, ref to, out axis);
			// Parallel or opposite vectors give a zero cross product, so the axis has no
			// direction: any axis across from serves, for no turn or a half turn.
			if(Helper.LengthSquared(axis) == 0f)
			{
				// UnitX is used unless from lies mostly along x, in which case UnitY avoids a
				// near-zero cross product.
				Vector3 across = Math.Abs(from.x) < 0.9f ? Vector3Helper.UnitX : Vector3Helper.UnitY;
				Helper.Cross(ref from, ref across, out axis);
			}
			axis.Normalize();

			float	cosine;
			Helper.Dot(ref from, ref to, out cosine);
			// Clamping keeps rounding from pushing the dot product outside acos's domain of -1 to
			// 1. Example: (1, 0, 0) to (0, 1, 0) gives axis (0, 0, 1) and acos(0), that is π/2
			// radians.
			cosine = Helper.Clamp(cosine, -1f, 1f);
		
			var		angle = (float)Math.Acos(cosine);
			// Only the rotation is set, and Dual keeps Identity's zero, so the result has no
			// translation.
			var instance	= Identity;
			QuaternionHelper.CreateFromAxisAngle(ref axis, angle, out instance.Real);
            return	instance;
		}

		#endregion
	}

	#endregion
}

namespace Cyvanix.Cobitto.Net
{
	#region Range

	/// <summary>
	/// Describes a window of entities relative to a Base item: a signed Count and whether Base
	/// itself is included.
	/// </summary>
	public struct Range
	{
		public Entity	Base;
		public int		Count;

		public bool		IncludeBase;

		/// <summary>
		/// Defaults to no base, ten entries, and the base included.
		/// </summary>
		public static Range	CreateDefault(int count = 10)
		{
			return new Range(){
				Base = null,
				Count = count,
				IncludeBase = true};
		}
		
		public Guid Id
		{
			// Guid.Empty stands for no base.
			get {return	Base == null ? Guid.Empty : Base.Id;}
		}

		public override string ToString()
		{
			// The text form is id,count,flag, with an empty id when Base is null.
			return	string.Format("{0},{1},{2}", Base == null ? "" : Id.ToString(), Count, Helper.ToLowerString(IncludeBase));
		}

		public string ToString(string key)
		{
			// Same as ToString, prefixed by key and an equals sign.
			return	string.Format("{0}={1},{2},{3}", key, Base == null ? "" : Id.ToString(), Count, Helper.ToLowerString(IncludeBase));
		}
		
		public static Range	Create<T>(List<T> items, int itemsPerPage, Direction command) where T : Entity
		{
			Range		instance;
			// Previous and Next exclude Base, starting from the first or last item, and Previous
			// negates the count. Example: 10 per page with Next gives the last item, 10, false.
			// Any other direction falls through to Current.
			switch(command)
			{
			default:
			case Direction.Current:
				instance.Base		= items.FirstOrDefault();
				instance.Count		= itemsPerPage;
				instance.IncludeBase= true;
				break;
			case Direction.Previous:
				instance.Base		= items.FirstOrDefault();
				instance.Count		= -itemsPerPage;
				instance.IncludeBase= false;
				break;
			case Direction.Next:
				instance.Base		= items.LastOrDefault();
				instance.Count		= itemsPerPage;
				instance.IncludeBase= false;
				break;
			}
			return	instance;
		}
	}

	#endregion
}
