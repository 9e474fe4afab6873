/*
 * Runs one shared torrent client for all downloaders, and Initialize must be called first.
 * Initialize creates the working folder, starts the client engine on the configured port and a DHT
 * engine on the next port, and loads saved DHT nodes and fast-resume data. CreateDownloader loads
 * a torrent file, applies the Ignore setting and any matching fast-resume entry, then registers
 * the manager and wraps it. Shutdown stops every registered torrent and writes its resume data and
 * the DHT nodes back to the working folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Zensatec.Download;
using OctoTorrent.BEncoding;
using OctoTorrent.Client;
using OctoTorrent.Client.Encryption;
using OctoTorrent.Common;
using OctoTorrent.Dht;
using OctoTorrent.Dht.Listeners;

namespace Zensatec.BitTorrent
	{
		public class BitTorrentEngine : IDownloadEngine
		{
			public void Initialize(string workingFolder, Dictionary<string, string> settings)
			{
				m_workingFolder = workingFolder;
				m_settings = settings;

				m_fastResumeFile =  Path.Combine(workingFolder,FAST_RESUME_FILE);
				m_dhtNodeFile =  Path.Combine(workingFolder,DHT_NODE_FILE);

				if (!Directory.Exists(workingFolder))
				{
					Directory.CreateDirectory(workingFolder);
				}

				// Shutdown is hooked to process exit and to unhandled exceptions, and runs only once.
				AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
				{
					Shutdown();
				};

				AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
				{
					Shutdown();
				};

				Thread.GetDomain().UnhandledException += (sender, args) =>
				{
					Shutdown();
				};

				// The Port setting is parsed with int.Parse, so a non-numeric value throws.
				// Without the setting, 13323 is used, which puts DHT on 13324.
				var port = settings.TryGetValue("Port", out var portString)?int.Parse(portString):DEFAULT_PORT;

				var engineSettings = new EngineSettings(workingFolder,port)
				                     {
					                     PreferEncryption = true,
					                     AllowedEncryption = EncryptionTypes.All
				                     };

				m_torrentDefaults = new TorrentSettings(40,225);

				m_engine = new ClientEngine(engineSettings);

				m_engine.ChangeListenEndpoint(new IPEndPoint(IPAddress.Any,port));

				byte[] nodes = null;
				try
				{
					// A missing or unreadable node file leaves nodes null, and the DHT engine is
					// started with that null.
					nodes = File.ReadAllBytes(m_dhtNodeFile);
				}
				catch (Exception e)
				{
					Console.WriteLine("No existing dht nodes could be loaded");
				}

				var dhtListener = new DhtListener(new IPEndPoint(IPAddress.Any, port + 1));
				var dhtEngine = new DhtEngine(dhtListener);
				m_engine.RegisterDht(dhtEngine);
				dhtListener.Start();
				m_engine.DhtEngine.Start(nodes);

				try
				{
					// Any failure to read or decode the file, including a missing file, falls back
					// to an empty dictionary keyed by hex info hash.
					m_fastResume =
						(BEncodedDictionary)
						BEncodedValue.Decode(File.ReadAllBytes(m_fastResumeFile));
				}
				catch
				{
					m_fastResume = new BEncodedDictionary();
				}
			}

			public IDownloader CreateDownloader(string url, string downloadPath, Dictionary<string, string> settings)
			{
				Torrent torrent;
				try
				{
					torrent = Torrent.Load(url);
					if (settings.ContainsKey("Ignore") && !string.IsNullOrWhiteSpace(settings["Ignore"]))
					{
						// Ignore is a '|'-separated list compared exactly against each file's
						// FullPath, with empty segments dropped. For example, "a.txt|sub/b.txt"
						// marks both matching files DoNotDownload.
						var ignoreFiles = settings["Ignore"].Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
						foreach (var torrentFile in torrent.Files.Where(torrentFile => ignoreFiles.Contains(torrentFile.FullPath)))
						{
							torrentFile.Priority = Priority.DoNotDownload;
						}
				    }

					Console.WriteLine(torrent.InfoHash);
				}
				catch (Exception e)
				{
					// Any failure while loading the torrent or applying Ignore returns null
					// instead of throwing.
					return null;
				}

				var manager = new TorrentManager(torrent, downloadPath, m_torrentDefaults);
				if (m_fastResume.ContainsKey(torrent.InfoHash.ToHex()))
				{
					// Saved resume data is applied before the manager is registered with the
					// engine.
					manager.LoadFastResume(new FastResume((BEncodedDictionary)m_fastResume[torrent.InfoHash.ToHex()]));
				}

				m_engine.Register(manager);

				return new BitTorrentDownloader(manager,url,downloadPath);
			}

			public bool CheckValid(string url)
			{
				// Only local .torrent files pass: the extension check ignores case, and the path
				// must exist on disk.
				return url.EndsWith(".torrent", StringComparison.InvariantCultureIgnoreCase) && File.Exists(url);
			}

			public string GetIdentify(string url)
			{
				var torrent = Torrent.Load(url);
				// Upper-cased so it matches BitTorrentDownloader.GetIdentify for the same torrent.
				return torrent.InfoHash.ToHex().ToUpper();
			}

			public void UnRegister(IDownloader downloader)
			{
				var torrentDownloader = downloader as BitTorrentDownloader;
				// Removing the entry stops a later CreateDownloader in this session from reusing
				// it. Shutdown rebuilds the saved file from the engine's registered torrents, not
				// from this dictionary.
				if(m_fastResume.ContainsKey(torrentDownloader.InfoHash))
				{
					m_fastResume.Remove(torrentDownloader.InfoHash);
				}
			}


			#region Private Methods

			private void Shutdown()
			{
				if (m_isShutdown)
					return;
				m_isShutdown = true;
				BEncodedDictionary currentFastResume = new BEncodedDictionary();
				foreach (var manager in m_engine.Torrents)
				{
					manager.Stop();

					while (manager.State != TorrentState.Stopped)
					{
						Console.WriteLine("{0} is {1}", manager.Torrent.Name, manager.State);
						Thread.Sleep(250);
					}

					try
					{
						// Resume data is saved only after the torrent reports Stopped. If saving
						// throws InvalidOperationException, the torrent is logged and left out of
						// the file.
						currentFastResume.Add(manager.Torrent.InfoHash.ToHex(), manager.SaveFastResume().Encode());
					}
					catch (InvalidOperationException e)
					{
						Console.WriteLine(e);
					}
				}

				// Both files are overwritten, so the fast-resume file then holds only the torrents
				// registered at shutdown.
				File.WriteAllBytes(m_dhtNodeFile,m_engine.DhtEngine.SaveNodes());
				File.WriteAllBytes(m_fastResumeFile,currentFastResume.Encode());
				m_engine.Dispose();
				foreach (TraceListener listener in Debug.Listeners)
				{
					listener.Flush();
					listener.Close();
				}
				// Give the tracker 2 seconds to process our "stopped" announce message.
				System.Threading.Thread.Sleep(2000);
			}

			#endregion

			#region Member Variables
            private const string FAST_RESUME_FILE = "FastResume.data";
            private const string DHT_NODE_FILE = "DhtNodes.data";
            private const int DEFAULT_PORT = 13323;
			private string m_workingFolder;
			private Dictionary<string, string> m_settings;
			private ClientEngine m_engine;
			private string m_fastResumeFile;
			private string m_dhtNodeFile;
			private TorrentSettings m_torrentDefaults;
			private BEncodedDictionary m_fastResume;
			private bool m_isShutdown;

		    #endregion
			
		}
}
