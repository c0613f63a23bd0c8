// Stand-in for UnityEngine.JsonUtility: JSON of the public and [SerializeField] fields of serializable
// types, with Unity's rules (no properties or dictionaries, enums as numbers, a parse error throws).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return "";
			}
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					WriteObject(w, obj, 0);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		/// <summary>
		/// A new instance is made for any type, Object subclasses included. Unity throws an
		/// ArgumentException for MonoBehaviour and ScriptableObject types, which it fills only
		/// through FromJsonOverwrite.
		/// </summary>
		public static object FromJson(string json, Type type)
		{
			object target = New(type);
			FromJsonOverwrite(json, target);
			return target;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json);
			}
			catch (JsonException)
			{
				throw new ArgumentException("JSON parse error: Invalid value.");
			}
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object)
				{
					throw new ArgumentException("JSON must represent an object type.");
				}
				ReadObject(doc.RootElement, objectToOverwrite, 0);
			}
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			foreach (Type t in chain)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
					{
						yield return f;
					}
				}
			}
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray || IsList(t))
			{
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				return !e.IsArray && !IsList(e) && Serializable(e);
			}
			return t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(decimal);
		}

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(obj), f.FieldType, depth);
			}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object v, Type type, int depth)
		{
			if (type == typeof(string))
			{
				w.WriteStringValue((string)v ?? "");
			}
			else if (type == typeof(bool))
			{
				w.WriteBooleanValue((bool)v);
			}
			else if (type.IsEnum)
			{
				w.WriteNumberValue(Convert.ToInt64(v));
			}
			else if (type == typeof(float))
			{
				w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (type == typeof(double))
			{
				w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (type.IsPrimitive)
			{
				w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
			}
			else if (typeof(Object).IsAssignableFrom(type))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", v is Object && (Object)v ? ((Object)v).GetInstanceID() : 0);
				w.WriteEndObject();
			}
			else if (type.IsArray || IsList(type))
			{
				Type e = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				w.WriteStartArray();
				if (v != null)
				{
					foreach (object item in (IEnumerable)v)
					{
						WriteValue(w, item, e, depth + 1);
					}
				}
				w.WriteEndArray();
			}
			else if (depth < 10)
			{
				WriteObject(w, v ?? New(type), depth + 1);
			}
			else
			{
				w.WriteNullValue();
			}
		}

		static void ReadObject(JsonElement e, object target, int depth)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				JsonElement v;
				if (e.TryGetProperty(f.Name, out v))
				{
					object value;
					if (TryRead(v, f.FieldType, f.GetValue(target), depth, out value))
					{
						f.SetValue(target, value);
					}
				}
			}
		}

		static bool TryRead(JsonElement e, Type type, object existing, int depth, out object value)
		{
			value = null;
			try
			{
				if (type == typeof(string))
				{
					value = e.ValueKind == JsonValueKind.String ? e.GetString() : (e.ValueKind == JsonValueKind.Number ? e.GetRawText() : null);
					return value != null;
				}
				if (type == typeof(bool))
				{
					if (e.ValueKind != JsonValueKind.True && e.ValueKind != JsonValueKind.False)
					{
						return false;
					}
					value = e.GetBoolean();
					return true;
				}
				if (type.IsEnum || type.IsPrimitive)
				{
					string raw = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
					if (e.ValueKind != JsonValueKind.Number && e.ValueKind != JsonValueKind.String)
					{
						return false;
					}
					if (type.IsEnum)
					{
						value = Enum.ToObject(type, long.Parse(raw, CultureInfo.InvariantCulture));
					}
					else if (type == typeof(float) || type == typeof(double))
					{
						value = Convert.ChangeType(double.Parse(raw, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
					}
					else
					{
						value = Convert.ChangeType(decimal.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
					}
					return true;
				}
				if (typeof(Object).IsAssignableFrom(type))
				{
					return false;
				}
				if (type.IsArray || IsList(type))
				{
					if (e.ValueKind != JsonValueKind.Array)
					{
						return false;
					}
					Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
					foreach (JsonElement item in e.EnumerateArray())
					{
						object read;
						items.Add(TryRead(item, elementType, null, depth + 1, out read) ? read : Default(elementType));
					}
					if (type.IsArray)
					{
						Array array = Array.CreateInstance(elementType, items.Count);
						items.CopyTo(array, 0);
						value = array;
					}
					else
					{
						value = items;
					}
					return true;
				}
				if (e.ValueKind != JsonValueKind.Object || depth >= 10)
				{
					return false;
				}
				value = existing ?? New(type);
				ReadObject(e, value, depth + 1);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}
		}

		static object Default(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

		// As Unity's serializer, a type needs no parameterless constructor: without one the object is
		// made with its fields at their defaults.
		static object New(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}
	}
}
