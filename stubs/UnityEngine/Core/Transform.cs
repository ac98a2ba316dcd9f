// Stand-in for the Unity engine: the transform tree (positions, parents, children) and UI rectangles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 localPos, localScl = Vector3.one;
		internal Quaternion localRot = Quaternion.identity;

		public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 position
		{
			get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
			set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentT == null ? localRot : parentT.rotation * localRot;
			set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
		public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
		public bool hasChanged { get; set; }

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = localPosition + localRot * Vector3.Scale(localScl, p);
			return parentT == null ? v : parentT.TransformPoint(v);
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = parentT == null ? p : parentT.InverseTransformPoint(p);
			return Unscale(Quaternion.Inverse(localRot) * (v - localPosition));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		Vector3 Unscale(Vector3 v) => new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRot = localRot * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
		public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount => children.Count;
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT && !ReferenceEquals(p, null)) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Can't make " + name + " a child of itself."); return; }
			bool was = go.activeInHierarchy;
			SetParentQuiet(p, worldPositionStays);
			if (was != go.activeInHierarchy) Host.ActiveChanged(go, !was);
		}
		internal void SetParentQuiet(Transform p, bool worldPositionStays)
		{
			Vector3 wp = position, ls = lossyScale;
			Quaternion wr = rotation;
			var scene = go.scene;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (p == null) go.sceneRef = scene;
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				var ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
			}
		}
		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
			return children[index];
		}
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t.parentT) if (t == p) return true;
			return false;
		}
		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
		List<Transform> Siblings => parentT?.children;
		public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? 0;
		public void SetSiblingIndex(int index)
		{
			var s = Siblings;
			if (s == null) return;
			s.Remove(this);
			s.Insert(Mathf.Clamp(index, 0, s.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		internal virtual void CopyFrom(Transform src) { localPos = src.localPos; localRot = src.localRot; localScl = src.localScl; }
		internal void ReplaceWith(Transform t)
		{
			t.go = go;
			t.parentT = parentT;
			t.CopyFrom(this);
			t.children = children;
			foreach (var c in children) c.parentT = t;
			if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
			go.components[go.components.IndexOf(this)] = t;
			go.tr = t;
			destroyed = true;
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

		Vector2 anchorMinV = new Vector2(0.5f, 0.5f), anchorMaxV = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f);
		Vector2 anchoredPos, sizeDeltaV = new Vector2(100f, 100f);
		float posZ;

		public Vector2 anchorMin { get => anchorMinV; set => Resize(() => anchorMinV = value); }
		public Vector2 anchorMax { get => anchorMaxV; set => Resize(() => anchorMaxV = value); }
		public Vector2 pivot { get => pivotV; set => pivotV = value; }
		public Vector2 anchoredPosition { get => anchoredPos; set => anchoredPos = value; }
		public Vector2 sizeDelta { get => sizeDeltaV; set => Resize(() => sizeDeltaV = value); }
		public Vector2 offsetMin
		{
			get => anchoredPos - Vector2.Scale(sizeDeltaV, pivotV);
			set => Resize(() => { var d = value - offsetMin; sizeDeltaV -= d; anchoredPos += Vector2.Scale(d, Vector2.one - pivotV); });
		}
		public Vector2 offsetMax
		{
			get => anchoredPos + Vector2.Scale(sizeDeltaV, Vector2.one - pivotV);
			set => Resize(() => { var d = value - offsetMax; sizeDeltaV += d; anchoredPos += Vector2.Scale(d, pivotV); });
		}

		// Scripts on rectangles whose size changed (this one or those inside it) hear OnRectTransformDimensionsChange.
		void Resize(Action change)
		{
			var tree = go.Subtree(false).Select(g => g.tr).OfType<RectTransform>().Select(r => (r, r.rect.size)).ToList();
			change();
			foreach (var (r, size) in tree)
				if (r.rect.size != size)
					foreach (var mb in r.go.Snapshot().OfType<MonoBehaviour>())
						if (mb.isActiveAndEnabled) Messages.Send(mb, "OnRectTransformDimensionsChange");
		}

		bool IsScreenRoot => parentT == null && go.components.Exists(c => c.GetType().Name == "Canvas");
		Rect ParentRect => parentT is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
		public Rect rect
		{
			get
			{
				if (IsScreenRoot)
					return new Rect(-pivotV.x * Screen.width, -pivotV.y * Screen.height, Screen.width, Screen.height);
				var size = Vector2.Scale(ParentRect.size, anchorMaxV - anchorMinV) + sizeDeltaV;
				return new Rect(-Vector2.Scale(pivotV, size), size);
			}
		}
		Vector2 AnchorReference
		{
			get
			{
				var pr = ParentRect;
				return pr.min + Vector2.Scale(pr.size, anchorMinV + Vector2.Scale(anchorMaxV - anchorMinV, pivotV));
			}
		}
		public override Vector3 localPosition
		{
			get
			{
				var p = IsScreenRoot ? Vector2.Scale(pivotV, new Vector2(Screen.width, Screen.height)) : AnchorReference + anchoredPos;
				return new Vector3(p.x, p.y, posZ);
			}
			set { anchoredPos = (Vector2)value - AnchorReference; posZ = value.z; }
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			var sd = sizeDeltaV;
			sd[i] = size - ParentRect.size[i] * (anchorMaxV[i] - anchorMinV[i]);
			sizeDelta = sd;
		}
		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin);
			corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax);
			corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}

		internal override void CopyFrom(Transform src)
		{
			base.CopyFrom(src);
			if (src is RectTransform r)
			{
				anchorMinV = r.anchorMinV; anchorMaxV = r.anchorMaxV; pivotV = r.pivotV;
				anchoredPos = r.anchoredPos; sizeDeltaV = r.sizeDeltaV; posZ = r.posZ;
			}
			else localPosition = src.localPos;
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
			rect != null && rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
	}
}
