// Small working replacement of the file server that src/cloud.cs talks to: HTTP on 127.0.0.1, one
// folder per user id under the root, sub-folders as folders, ids kept in root/index.txt.
// Requests come as ?r=CODE (GET) or as the form fields "datas"=CODE and "bindata" (POST), CODE being
// cloud.CryptString of "d*owner" (list), "l*owner*id" (load: raw bytes back), "c*owner*parent*stat"
// (create, name in bindata as UTF-16BE), "s*owner*id" (save bindata), "r*owner*id" (rename to
// bindata), "D*owner*id" (delete). Other answers come back as "!" CODE ("$" CODE)... "?".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace fileserver
{
	public sealed class server : IDisposable
	{
		const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUV";
		readonly HttpListener listener = new HttpListener();
		readonly string root;
		readonly Dictionary<int, (int user, string path)> ids = new Dictionary<int, (int, string)>();
		readonly Random rnd = new Random();

		public static void Main(string[] args)
		{
			int port = 8080;
			string root = "files", seed = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				else if (args[i] == "--root") root = args[i + 1];
				else if (args[i] == "--seed") seed = args[i + 1];
			}
			start(port, root, seed);
			Console.WriteLine("file server on http://127.0.0.1:" + port + "/ keeping files in " + Path.GetFullPath(root));
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Serves until Dispose. A new user 1 folder gets the files of seed (default: the samples/ folder
		/// beside asi.sln above the current or the program's directory) in its folder "samples".
		/// </summary>
		public static server start(int port, string root, string seed = null)
		{
			var s = new server(root, seed ?? findsamples());
			s.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			s.listener.Start();
			new Thread(s.serve) { IsBackground = true }.Start();
			return s;
		}

		public void Dispose() => listener.Close();

		static string findsamples()
		{
			foreach (string from in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var d = new DirectoryInfo(from); d != null; d = d.Parent)
					if (System.IO.File.Exists(Path.Combine(d.FullName, "asi.sln")))
						return Path.Combine(d.FullName, "samples");
			return null;
		}

		server(string root, string seed)
		{
			this.root = Path.GetFullPath(root);
			string user1 = Path.Combine(this.root, "1");
			if (!Directory.Exists(user1) && seed != null && Directory.Exists(seed))
			{
				Directory.CreateDirectory(Path.Combine(user1, "samples"));
				foreach (string f in Directory.GetFiles(seed))
					System.IO.File.Copy(f, Path.Combine(user1, "samples", Path.GetFileName(f)));
			}
			Directory.CreateDirectory(user1);
			string index = Path.Combine(this.root, "index.txt");
			if (System.IO.File.Exists(index))
				foreach (string l in System.IO.File.ReadAllLines(index))
				{
					string[] p = l.Split('\t');
					if (p.Length == 3 && exists(int.Parse(p[1]), p[2])) ids[int.Parse(p[0])] = (int.Parse(p[1]), p[2]);
				}
			// Files and folders put there by hand get new ids.
			foreach (string u in Directory.GetDirectories(this.root))
				if (int.TryParse(Path.GetFileName(u), out int user))
					foreach (string e in Directory.GetFileSystemEntries(u, "*", SearchOption.AllDirectories).OrderBy(e => e, StringComparer.Ordinal))
					{
						string rel = Path.GetRelativePath(u, e).Replace('\\', '/');
						if (!ids.Values.Contains((user, rel))) ids[nextid()] = (user, rel);
					}
			saveindex();
		}

		string full(int user, string path) => Path.Combine(root, user.ToString(), path);
		bool exists(int user, string path) => System.IO.File.Exists(full(user, path)) || Directory.Exists(full(user, path));
		int nextid() => ids.Count == 0 ? 1 : ids.Keys.Max() + 1;
		void saveindex() => System.IO.File.WriteAllLines(Path.Combine(root, "index.txt"), ids.Select(k => k.Key + "\t" + k.Value.user + "\t" + k.Value.path));

		void serve()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { return; }
				byte[] reply;
				try { reply = answer(ctx.Request); }
				catch (Exception) { reply = wrap("*ERR"); }
				try
				{
					ctx.Response.ContentLength64 = reply.Length;
					ctx.Response.OutputStream.Write(reply, 0, reply.Length);
					ctx.Response.Close();
				}
				catch (Exception) { }
			}
		}

		byte[] answer(HttpListenerRequest q)
		{
			string code = q.QueryString["r"];
			byte[] bin = null;
			if (q.HttpMethod == "POST")
			{
				var body = new MemoryStream();
				q.InputStream.CopyTo(body);
				var parts = form(body.ToArray(), q.ContentType ?? "");
				code = parts.TryGetValue("datas", out byte[] c) ? Encoding.UTF8.GetString(c) : null;
				parts.TryGetValue("bindata", out bin);
			}
			string[] a = (decode(code ?? "") ?? "").Split('*');
			int user = int.Parse(a[1]);
			if (user < 0) return wrap("*ERR");
			switch (a[0])
			{
				case "d": return wrap("*OKI*" + listing(user));
				case "l": return file(user, a[2], out string lp) ? System.IO.File.ReadAllBytes(full(user, lp)) : wrap("*ERR");
				case "s":
					if (!file(user, a[2], out string sp) || bin == null) return wrap("*ERR");
					System.IO.File.WriteAllBytes(full(user, sp), bin);
					return wrap("*OKI");
				case "c":
				{
					string name = Encoding.BigEndianUnicode.GetString(bin ?? new byte[0]), parent = "";
					if (a[2] != "-1" && (!ids.TryGetValue(int.Parse(a[2]), out var p) || p.user != user || !Directory.Exists(full(user, p.path)))) return wrap("*ERR");
					if (a[2] != "-1") parent = ids[int.Parse(a[2])].path + "/";
					if (!goodname(name) || exists(user, parent + name)) return wrap("*ERR");
					if ((int.Parse(a[3]) & 1) != 0) Directory.CreateDirectory(full(user, parent + name));
					else { Directory.CreateDirectory(full(user, parent)); System.IO.File.WriteAllBytes(full(user, parent + name), new byte[0]); }
					ids[nextid()] = (user, parent + name);
					saveindex();
					return wrap("*OKI");
				}
				case "r":
				case "D":
				{
					if (!ids.TryGetValue(int.Parse(a[2]), out var e) || e.user != user) return wrap("*ERR");
					string to = null, dir = Path.GetDirectoryName(e.path).Replace('\\', '/');
					if (a[0] == "r")
					{
						string name = Encoding.BigEndianUnicode.GetString(bin ?? new byte[0]);
						to = dir == "" ? name : dir + "/" + name;
						if (!goodname(name) || exists(user, to)) return wrap("*ERR");
						if (Directory.Exists(full(user, e.path))) Directory.Move(full(user, e.path), full(user, to));
						else System.IO.File.Move(full(user, e.path), full(user, to));
					}
					else if (Directory.Exists(full(user, e.path))) Directory.Delete(full(user, e.path), true);
					else System.IO.File.Delete(full(user, e.path));
					// The entry and, for a folder, everything in it follow the move or go.
					foreach (var k in ids.Where(k => k.Value.user == user && (k.Value.path == e.path || k.Value.path.StartsWith(e.path + "/"))).ToList())
						if (to == null) ids.Remove(k.Key);
						else ids[k.Key] = (user, to + k.Value.path.Substring(e.path.Length));
					saveindex();
					return wrap("*OKI");
				}
			}
			return wrap("*ERR");
		}

		static bool goodname(string n) => n.Length > 0 && n != "." && n != ".." && n.IndexOfAny(new[] { '/', '\\', '\0' }) < 0;

		bool file(int user, string id, out string path)
		{
			path = ids.TryGetValue(int.Parse(id), out var e) && e.user == user ? e.path : null;
			return path != null && System.IO.File.Exists(full(user, path));
		}

		/// <summary>
		/// Entries joined by \x01, fields by \x02: id, stat (1 for a folder), parent id (-1 at the top),
		/// date, length, then the name as "high\x03low\x03" per UTF-16 unit, as cloud.filldir reads it.
		/// </summary>
		string listing(int user)
		{
			var byname = ids.Where(k => k.Value.user == user).ToDictionary(k => k.Value.path, k => k.Key);
			var sb = new StringBuilder();
			foreach (var k in byname.OrderBy(k => k.Key, StringComparer.Ordinal))
			{
				string f = full(user, k.Key), dir = Path.GetDirectoryName(k.Key).Replace('\\', '/');
				bool folder = Directory.Exists(f);
				if (sb.Length > 0) sb.Append('\x01');
				sb.Append(k.Value + "\x02" + (folder ? 1 : 0) + "\x02" + (dir == "" ? -1 : byname[dir]) + "\x02");
				sb.Append(System.IO.File.GetLastWriteTime(f).ToString("dd/MM/yyyy HH:mm:ss") + "\x02" + (folder ? 0 : new FileInfo(f).Length) + "\x02");
				foreach (char c in Path.GetFileName(k.Key)) sb.Append((c >> 8) + "\x03" + (c & 0xFF) + "\x03");
			}
			return sb.ToString();
		}

		static Dictionary<string, byte[]> form(byte[] body, string type)
		{
			var parts = new Dictionary<string, byte[]>();
			var m = Regex.Match(type, "boundary=\"?([^\";]+)");
			if (!m.Success) return parts;
			byte[] sep = Encoding.ASCII.GetBytes("\r\n--" + m.Groups[1].Value), end = Encoding.ASCII.GetBytes("\r\n\r\n");
			// Each part sits between "--boundary" lines; the first has no CRLF before it.
			int pos = body.AsSpan().IndexOf(sep.AsSpan(2)) + sep.Length - 2;
			while (pos >= sep.Length - 2)
			{
				int head = body.AsSpan(pos).IndexOf(end), next = body.AsSpan(pos).IndexOf(sep);
				if (head < 0 || next < 0 || head > next) break;
				var name = Regex.Match(Encoding.UTF8.GetString(body, pos, head), "[; ]name=\"?([^\";\r\n]+)");
				if (name.Success) parts[name.Groups[1].Value] = body.AsSpan(pos + head + 4, next - head - 4).ToArray();
				pos += next + sep.Length;
			}
			return parts;
		}

		static ushort crc16(string s)
		{
			ushort crc = 0xFFFF;
			foreach (char c in s)
			{
				crc ^= c;
				for (int j = 0; j < 8; j++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
			}
			return crc;
		}

		/// <summary>
		/// The inverse of cloud.CryptString: 5 bits per digit, low bits first, give the bytes of the
		/// text XORed with the two letters that follow it, then its CRC-16 in 4 hex digits. Null if bad.
		/// </summary>
		static string decode(string code)
		{
			var x = new StringBuilder();
			int cur = 0, nb = 0;
			foreach (char c in code)
			{
				int v = digits.IndexOf(c);
				if (v < 0) return null;
				for (int k = 0; k < 5; k++)
				{
					cur |= ((v >> k) & 1) << nb;
					if (++nb == 8) { x.Append((char)cur); cur = 0; nb = 0; }
				}
			}
			string s = x.ToString();
			int n = s.Length;
			if (n < 6 || !ushort.TryParse(s.Substring(n - 4), System.Globalization.NumberStyles.HexNumber, null, out ushort crc) || crc16(s.Substring(0, n - 4)) != crc) return null;
			var t = new StringBuilder();
			for (int i = 0; i < n - 6; i++) t.Append((char)(s[i] ^ (s[n - 6 + i % 2] & 0x3F)));
			return t.ToString();
		}

		/// <summary>What cloud.CryptString makes of t (any two letters).</summary>
		string encode(string t)
		{
			string st = "" + (char)('A' + rnd.Next(25)) + (char)('A' + rnd.Next(25));
			var sb = new StringBuilder();
			for (int i = 0; i < t.Length; i++) sb.Append((char)(t[i] ^ (st[i % 2] & 0x3F)));
			sb.Append(st);
			string s = sb.Append(crc16(sb.ToString()).ToString("x4")).ToString();
			var o = new StringBuilder();
			for (int bit = 0; bit < s.Length * 8; bit += 5)
			{
				int v = 0;
				for (int k = 0; k < 5 && bit + k < s.Length * 8; k++) v |= ((s[(bit + k) / 8] >> ((bit + k) % 8)) & 1) << k;
				o.Append(digits[v]);
			}
			return o.ToString();
		}

		/// <summary>"!" then t encoded in pieces joined by "$" (cloud decodes each piece alone), then "?".</summary>
		byte[] wrap(string t)
		{
			var pieces = new List<string>();
			for (int i = 0; i < t.Length; i += 96) pieces.Add(encode(t.Substring(i, Math.Min(96, t.Length - i))));
			return Encoding.ASCII.GetBytes("!" + string.Join("$", pieces) + "?");
		}
	}
}
