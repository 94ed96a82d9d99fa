// Stand-in for the Unity engine's Instantiate: a deep copy of a GameObject tree, serialized fields copied, references inside the tree re-pointed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Transform TransformOf(Object o) { return o is GameObject g ? g.transform : (o as Component)?.transform; }

		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject || original is Component)
			{
				GameObject source = original as GameObject ?? ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>();
				GameObject copy = CopyTree(source, map);
				copy.name = source.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
				var before = Engine.Snapshot(copy.transform).Select(p => new KeyValuePair<GameObject, bool>(p.Key, false)).ToList();
				foreach (var p in before) { p.Key.isAsset = false; Engine.Register(p.Key); }
				if (parent != null) copy.transform.SetParentRaw(parent);
				Engine.ApplyActivation(before);
				return map[original];
			}
			Object o = (Object)CreateInstance(original.GetType());
			CopyFields(original, o, new Dictionary<Object, Object>());
			o.name = original.name + "(Clone)";
			return o;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name, true);
			copy.tag = source.tag;
			copy.layer = source.layer;
			if (!source.activeSelf) copy.SetActive(false);
			Transform st = source.transform, ct = copy.transform;
			ct.localPosition = st.localPosition; ct.localScale = st.localScale; ct.localRotation = st.localRotation;
			map[source] = copy;
			map[st] = ct;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)CreateInstance(c.GetType());
				nc.gameObject = copy;
				if (c is Behaviour b) ((Behaviour)nc).isEnabled = b.isEnabled;
				copy.components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in st.children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.SetParentRaw(ct);
			}
			return copy;
		}

		internal static object CreateInstance(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
		}

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, const or [NonSerialized]; the stand-ins' own state too.</summary>
		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out FieldInfo[] fs)) return fs;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool stub = t.Assembly == typeof(Object).Assembly;
					if (f.IsPublic || stub || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
				}
			return fieldCache[type] = list.ToArray();
		}

		/// <summary>As Unity's serializer leaves them: serialized strings, lists, arrays and [Serializable] objects are never null.</summary>
		internal static void InitSerialized(object target, int depth = 0)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				Type t = f.FieldType;
				if (f.GetValue(target) != null || f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
				if (t == typeof(string)) f.SetValue(target, "");
				else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
				else if (depth < 4 && t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
				{
					object o = Activator.CreateInstance(t);
					InitSerialized(o, depth + 1);
					f.SetValue(target, o);
				}
			}
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
			{
				object v = f.GetValue(source);
				if (TryCopy(v, f.FieldType, map, 0, out object copied)) f.SetValue(target, copied);
			}
		}

		static bool Serializable(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t) || t.IsArray ||
				(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || t.IsDefined(typeof(SerializableAttribute), false) ||
				t.Assembly == typeof(Object).Assembly;
		}

		static bool TryCopy(object v, Type declared, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = v;
			if (v == null) return Serializable(declared);
			Type t = v.GetType();
			if (v is Object o) { result = map.TryGetValue(o, out Object m) ? m : o; return true; }
			// Any struct is copied whole here, private fields included. Unity serializes only
			// built-in structs and those marked [Serializable], and leaves other struct fields of
			// a clone at their defaults.
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return true;
			if (depth > 8 || !Serializable(t)) return false;
			if (v is Array a)
			{
				Type et = t.GetElementType();
				var na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) { TryCopy(a.GetValue(i), et, map, depth + 1, out object e); na.SetValue(e, i); }
				result = na;
				return true;
			}
			if (v is IList list && t.IsGenericType)
			{
				Type et = t.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object item in list) { TryCopy(item, et, map, depth + 1, out object e); nl.Add(e); }
				result = nl;
				return true;
			}
			if (v is IEnumerable) return false;
			object n = CreateInstance(t);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && t.Assembly != typeof(Object).Assembly)) continue;
				if (TryCopy(f.GetValue(v), f.FieldType, map, depth + 1, out object fv)) f.SetValue(n, fv);
			}
			result = n;
			return true;
		}
	}
}
