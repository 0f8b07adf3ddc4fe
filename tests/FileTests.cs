/*
 * Runs the cloud client and both file browsers against a local fileserver.server. Each test gets a
 * temporary root, a free port and cloud.endpoint pointed at that port. Requests complete
 * asynchronously, so tests poll with until, which pumps StandInPlayer frames. Completion is read
 * from cloud.phase, which is 0 once a listing is in, 2 after a load and 6 after a save, as the
 * waits below use it. The store keeps each user's files under a folder named by user number, which
 * is why paths go through store/1. The server is seeded with relay.asi, which the listing shows as
 * samples/relay.asi.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UIE = UnityEngine.UIElements;

namespace asi.Tests
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which matters because StandInPlayer and
	/// cloud.endpoint are static and shared.
	/// </summary>
	[Collection("StandInPlayer")]
	public class FileTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance per test, so each test gets its own GUID-named folder, and
		/// Dispose deletes it.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "asifiles" + Guid.NewGuid().ToString("N"));
		readonly string store;
		readonly fileserver.server srv;
		/// <summary>
		/// Three bytes, which is why listings show len 3 and "3 b".
		/// </summary>
		static readonly byte[] relay = { 1, 2, 3 };

		public FileTests()
		{
			StandInPlayer.Reset();
			string seed = System.IO.Directory.CreateDirectory(Path.Combine(root, "seed")).FullName;
			System.IO.File.WriteAllBytes(Path.Combine(seed, "relay.asi"), relay);
			int port = freeport();
			store = Path.Combine(root, "store");
			srv = fileserver.server.start(port, store, seed);
			cloud.endpoint = "http://127.0.0.1:" + port + "/";
		}

		/// <summary>
		/// Binding port 0 lets the system pick a free port, which is released again at once. The
		/// load at 304 also uses this to aim at a port with no server behind it.
		/// </summary>
		static int freeport()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Dispose()
		{
			// The server is disposed before its folders are deleted.
			srv.Dispose();
			System.IO.Directory.Delete(root, true);
		}

		static void until(Func<bool> done)
		{
			// Up to 1000 rounds of one 0.01 s frame plus a 5 ms sleep. The final assert fails the
			// test if done never held.
			for (int i = 0; i < 1000 && !done(); i++) { StandInPlayer.Frame(0.01f); System.Threading.Thread.Sleep(5); }
			Assert.True(done());
		}

		/// <summary>
		/// First throws if the name is not in the current listing.
		/// </summary>
		static int id(cloud c, string fullname) => c.dis.First(d => d.fullname == fullname).id;

		[Fact]
		public void CloudListsSavesLoadsRenamesAndDeletesOnTheServer()
		{
			cloud c = new GameObject("cloud").AddComponent<cloud>();
			c.getdirectory(1);
			until(() => c.phase == 0 && c.dis.Count > 0);
			Assert.Equal(new[] { "samples", "samples/relay.asi" }, c.dis.Select(d => d.fullname));
			// The folder has stat 1 and parent −1 at the top level, and the file has stat 0 with
			// its folder's id as parent.
			Assert.Equal((1, -1), (c.dis[0].stat, c.dis[0].parent));
			Assert.Equal((0, c.dis[0].id, 3u), (c.dis[1].stat, c.dis[1].parent, c.dis[1].len));

			byte[] mine = { 9, 8, 7, 6 };
			// The space and the non-ASCII letter check that names survive the round trip to the
			// server.
			c.save(1, "samples/mine ü.asi", mine);
			until(() => c.phase == 6);
			c.load(1, "samples/mine ü.asi");
			until(() => c.phase == 2);
			Assert.Equal(mine, c.data);

			// Rename takes only the new name, and the file stays in its folder.
			c.rename(1, id(c, "samples/mine ü.asi"), "yours.asi");
			until(() => c.phase == 0 && c.dis.Any(d => d.fullname == "samples/yours.asi"));
			Assert.Equal(mine, System.IO.File.ReadAllBytes(Path.Combine(store, "1", "samples", "yours.asi")));

			c.delete(1, id(c, "samples/yours.asi"));
			until(() => c.phase == 0 && c.dis.Count > 0);
			Assert.Equal(new[] { "samples", "samples/relay.asi" }, c.dis.Select(d => d.fullname));
			Assert.False(System.IO.File.Exists(Path.Combine(store, "1", "samples", "yours.asi")));

			// A save into a folder that is not there ends, with nothing written.
			c.save(1, "none/mine.asi", mine);
			// A failed save ends in a fresh listing, phase 0, still holding just the two seeded
			// entries.
			until(() => c.phase == 0 && c.dis.Count > 0);
			Assert.Equal(2, c.dis.Count);
		}

		[Fact]
		public void LoadingWhatIsNotThereLeavesTheDataAsItWas()
		{
			cloud c = new GameObject("cloud").AddComponent<cloud>();
			c.load(1, "samples/none.asi");
			// A name not found ends in a listing, and data stays null.
			until(() => c.phase == 0 && c.dis.Count > 0);
			Assert.Null(c.data);
			// Asked by an id that is gone, the server answers an error wrapped in "!...?": no data.
			c.load(1, 999);
			until(() => c.phase == 2);
			Assert.Equal(("*ERR", null), (c.answer, c.data));
			// With no server to answer, nothing either.
			cloud.endpoint = "http://127.0.0.1:" + freeport() + "/";
			c.load(1, 1);
			until(() => c.phase == 2);
			Assert.Equal(("err", null), (c.answer, c.data));
		}

		// The file browser canvas as a scene holds it; cloud sits outside it, since hiding the canvas
		// would stop its requests.
		static filebrowser2 browser(out cloud c, out GameObject main)
		{
			main = new GameObject("maincanvas");
			var canvas = new GameObject("filebrowsercanvas");
			// The canvas stays inactive while the fields below are wired, and open activates it.
			canvas.SetActive(false);
			c = new GameObject("cloud").AddComponent<cloud>();
			var fb = canvas.AddComponent<filebrowser2>();
			canvas.AddComponent<TreeViewControl>();
			(fb.cloud, fb.maincanvas, fb.filebrowsercanvas) = (c, main, canvas);
			fb.m_ok = new GameObject("ok").AddComponent<Button>();
			fb.m_ok.onClick.AddListener(fb.onok);
			fb.m_cancel = new GameObject("cancel").AddComponent<Button>();
			fb.m_cancel.onClick.AddListener(fb.oncancel);
			fb.saveif = new GameObject("saveif").AddComponent<InputField>();
			fb.placeholder = (RectTransform)new GameObject("placeholder").transform;
			// Parenting the controls under the canvas makes them hide and show with it.
			foreach (var b in new Component[] { fb.m_ok, fb.m_cancel, fb.saveif, fb.placeholder }) b.transform.SetParent(canvas.transform);
			return fb;
		}

		static TreeViewControl open(filebrowser2 fb, GameObject main, bool save)
		{
			// The mode is set before the canvas is activated, and the wait returns once the
			// listing has filled the tree.
			fb.thisissave = save;
			main.SetActive(false);
			fb.filebrowsercanvas.SetActive(true);
			var tree = fb.GetComponent<TreeViewControl>();
			until(() => fb.cloud.phase == 0 && tree.Items.Count > 0);
			return tree;
		}

		[Fact]
		public void BrowserSavesNewThenOverExistingFileInTheSelectedFolder()
		{
			var fb = browser(out cloud c, out GameObject main);
			string path = Path.Combine(store, "1", "samples", "new.asi");
			// On the first pass the file is missing, so the folder is selected and the name typed.
			// On the second pass the file exists, and selecting it fills the name box, which the
			// next assert checks.
			foreach (byte[] design in new[] { new byte[] { 5, 5 }, new byte[] { 6, 6, 6 } })
			{
				fb.tobesaved = design;
				var tree = open(fb, main, true);
				if (System.IO.File.Exists(path)) tree.select(id(c, "samples/new.asi"));
				else { tree.select(id(c, "samples")); fb.saveif.text = "new.asi"; }
				Assert.Equal("new.asi", fb.saveif.text);
				fb.m_ok.onClick.Invoke();
				Assert.True(main.activeSelf && !fb.filebrowsercanvas.activeSelf);
				until(() => c.phase == 6);
				// What lands on disk is the compressed design, not the raw bytes.
				Assert.Equal(CompressString.StringCompressor.Compress(design), System.IO.File.ReadAllBytes(path));
			}
		}

		[Fact]
		public void BrowserRenamesDeletesAndCancels()
		{
			var fb = browser(out cloud c, out GameObject main);
			var tree = open(fb, main, false);
			// Dump rows: folders end in "/", and files are indented two spaces with their creation
			// date and size.
			Assert.Equal(new[] { "samples/", "  relay.asi  " + c.dis[1].creationdate + "  3 b" }, tree.dump());
			tree.renamemode(id(c, "samples/relay.asi"), "motor.asi");
			fb.m_ok.onClick.Invoke();
			StandInPlayer.Frame(0.01f);
			// After one frame the tree already shows the new name, before the server confirms. The
			// first 11 characters skip the date.
			Assert.Equal("  motor.asi", tree.dump()[1].Substring(0, 11));
			until(() => c.phase == 0 && c.dis.Count > 0 && System.IO.File.Exists(Path.Combine(store, "1", "samples", "motor.asi")));
			Assert.Equal(0, tree.mode);

			tree.deletemode(id(c, "samples/motor.asi"));
			fb.m_ok.onClick.Invoke();
			StandInPlayer.Frame(0.01f);
			Assert.Equal(new[] { "samples/" }, tree.dump());
			until(() => c.phase == 0 && c.dis.Count > 0);
			Assert.Empty(System.IO.Directory.GetFiles(Path.Combine(store, "1", "samples")));
			// Delete keeps the browser open; only cancel closes it.
			Assert.True(fb.filebrowsercanvas.activeSelf);

			fb.m_cancel.onClick.Invoke();
			Assert.True(main.activeSelf && !fb.filebrowsercanvas.activeSelf);
		}

		// A folder in a folder shows in the tree under its parent.
		[Fact]
		public void BrowserShowsAFolderInAFolder()
		{
			string files = Path.Combine(root, "nested");
			System.IO.Directory.CreateDirectory(Path.Combine(files, "1", "samples", "sub"));
			System.IO.File.WriteAllBytes(Path.Combine(files, "1", "samples", "sub", "x.asi"), relay);
			int port = freeport();
			// This server has no seed, so the listing holds only the prepared nested folder, one
			// indent level deeper per folder.
			using (fileserver.server.start(port, files))
			{
				cloud.endpoint = "http://127.0.0.1:" + port + "/";
				var fb = browser(out cloud c, out GameObject main);
				var tree = open(fb, main, false);
				Assert.Equal(new[] { "samples/", "  sub/", "    x.asi  " + c.dis[2].creationdate + "  3 b" }, tree.dump());
			}
		}

		// The program's scene on a file server seeded with samples/: the open button, a pick in the
		// tree and OK bring the sample into the diagram; a stored file that is no design is refused
		// and leaves the diagram as it was.
		[Fact]
		public void ThroughTheBrowserAndTheCloudTheChosenSampleOpensInTheDiagram()
		{
			int port = freeport();
			string files = Path.Combine(root, "scene");
			using (fileserver.server.start(port, files))
			{
				// Builds the program's scene against the server and runs two frames so it is
				// ready.
				player.Scene s = player.Scene.Build("http://127.0.0.1:" + port + "/");
				s.Frame(2);
				TreeViewControl tree = s.fb2.m_myTreeView;
				lorvenor.asi before = mainasi2.current.asi;
				// On the first pass the server's samples/relay.asi opens as a design. The file is
				// then overwritten with the three relay bytes, which are no design, so the second
				// pass must leave the diagram as it was.
				foreach (bool design in new[] { true, false })
				{
					player.Scene.Find("open").GetComponent<Button>().onClick.Invoke();
					until(() => s.files.phase == 0 && tree.Items.Count > 0);
					Assert.True(tree.select(id(s.files, "samples/relay.asi")));
					player.Scene.Find("ok").GetComponent<Button>().onClick.Invoke();
					until(() => s.files.phase == 0);
					Assert.True(s.maincanvas.activeSelf && !s.filebrowsercanvas.activeSelf);
					if (design)
					{
						Assert.NotSame(before, mainasi2.current.asi);
						// The expected object types, in the order the design lists them.
						Assert.Equal("asi_alim24v asi_alim0v asi_contact asi_contact asi_coil asi_linkhelec asi_linkhelec asi_linkhelec asi_linkvelec asi_linkvelec",
							string.Join(" ", mainasi2.current.asi.asiobjs.Select(o => o.GetType().Name)));
						before = mainasi2.current.asi;
						System.IO.File.WriteAllBytes(Path.Combine(files, "1", "samples", "relay.asi"), relay);
					}
				}
				Assert.Same(before, mainasi2.current.asi);
			}
		}

		[Fact]
		public void ToolkitBrowserShowsItsTreeAndOkOnlyForAFile()
		{
			var main = new GameObject("maincanvas");
			var canvas = new GameObject("filebrowsercanvas");
			var go = new GameObject("uibrowser");
			go.transform.SetParent(canvas.transform);
			var fb = go.AddComponent<filebrowser>();
			(fb.maincanvas, fb.filebrowsercanvas, fb.uiDocument) = (main, canvas, go.AddComponent<UIE.UIDocument>());
			// The document tree is built in code with the element names the browser queries:
			// Treeview, ok and cancel.
			fb.vta = new UIE.VisualTreeAsset(() =>
			{
				var r = new UIE.VisualElement();
				foreach (var e in new UIE.VisualElement[] { new UIE.TreeView { name = "Treeview" }, new UIE.Button { name = "ok" }, new UIE.Button { name = "cancel" } }) r.Add(e);
				return r;
			});
			// The entry template is private, so it is set by reflection. Each row gets name, date
			// and len labels.
			typeof(filebrowser).GetField("m_EntryTemplate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fb, new UIE.VisualTreeAsset(() =>
			{
				var r = new UIE.VisualElement();
				foreach (string n in new[] { "name", "date", "len" }) r.Add(new UIE.Label { name = n });
				return r;
			}));
			// One frame lets the browser build its tree.
			StandInPlayer.Frame(0.01f);
			var root = fb.uiDocument.rootVisualElement;
			var tv = UIE.UQueryExtensions.Q<UIE.TreeView>(root, "Treeview");
			var ok = UIE.UQueryExtensions.Q<UIE.Button>(root, "ok");
			Assert.Equal(35, tv.childCount);
			Assert.Equal(new[] { "Sample", "pneumatic" }, new[] { 0, 1 }.Select(i => UIE.UQueryExtensions.Q<UIE.Label>(tv[i], "name").text));
			Assert.Equal("12ko", UIE.UQueryExtensions.Q<UIE.Label>(tv[1], "len").text);
			// OK starts disabled, is enabled by selecting row 1 and is disabled again by row 4.
			Assert.False(ok.enabledSelf);
			tv.SetSelection(1);
			Assert.True(ok.enabledSelf);
			tv.SetSelection(4);
			Assert.False(ok.enabledSelf);
			// Both cancel and OK close the browser and bring back the main canvas.
			foreach (string b in new[] { "cancel", "ok" })
			{
				tv.SetSelection(1);
				canvas.SetActive(true);
				main.SetActive(false);
				UIE.UQueryExtensions.Q<UIE.Button>(root, b).Click();
				Assert.True(main.activeSelf && !canvas.activeSelf);
			}
		}
	}
}
