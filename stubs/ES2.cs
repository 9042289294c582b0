// Stand-in for Easy Save 2 (ES2): "file?tag=name" paths under Application.persistentDataPath, kept as plain text lines "tag=v1,v2"; encrypt and password are not applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class ES2
{
	static void Parse(string path, out string file, out string tag)
	{
		int q = path.IndexOf('?');
		file = Path.Combine(Application.persistentDataPath, q < 0 ? path : path.Substring(0, q));
		tag = q < 0 ? null : path.Substring(q + 1).Split('&').Where(p => p.StartsWith("tag=")).Select(p => p.Substring(4)).FirstOrDefault();
	}

	static List<KeyValuePair<string, string>> Read(string file)
	{
		if (!File.Exists(file)) return new List<KeyValuePair<string, string>>();
		return File.ReadAllLines(file).Where(l => l.Contains('='))
			.Select(l => new KeyValuePair<string, string>(l.Substring(0, l.IndexOf('=')), l.Substring(l.IndexOf('=') + 1))).ToList();
	}

	static void Write(string file, List<KeyValuePair<string, string>> entries)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllLines(file, entries.Select(e => e.Key + "=" + e.Value));
	}

	static string Get(string path)
	{
		Parse(path, out var file, out var tag);
		foreach (var e in Read(file)) if (e.Key == (tag ?? "")) return e.Value;
		throw new InvalidOperationException("ES2: nothing saved at " + path);
	}

	static T Convert<T>(string s) => (T)System.Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);

	public static bool Exists(string path)
	{
		Parse(path, out var file, out var tag);
		return tag == null ? File.Exists(file) : Read(file).Any(e => e.Key == tag);
	}

	public static void Save<T>(T value, string path)
	{
		Parse(path, out var file, out var tag);
		// Stored as comma-joined text; Easy Save 2 writes its own binary format.
		string s = value is Array a ? string.Join(",", a.Cast<object>().Select(v => System.Convert.ToString(v, CultureInfo.InvariantCulture)))
			: System.Convert.ToString(value, CultureInfo.InvariantCulture);
		var entries = Read(file);
		entries.RemoveAll(e => e.Key == (tag ?? ""));
		entries.Add(new KeyValuePair<string, string>(tag ?? "", s));
		Write(file, entries);
	}

	public static T Load<T>(string path) => Convert<T>(Get(path));

	public static T[] LoadArray<T>(string path)
	{
		string s = Get(path);
		return s.Length == 0 ? new T[0] : s.Split(',').Select(Convert<T>).ToArray();
	}

	public static void Delete(string path)
	{
		Parse(path, out var file, out var tag);
		if (tag == null) { File.Delete(file); return; }
		var entries = Read(file);
		if (entries.RemoveAll(e => e.Key == tag) > 0) Write(file, entries);
	}
}
