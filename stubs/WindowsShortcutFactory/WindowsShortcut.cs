// Stand-in for the WindowsShortcutFactory library (not served by any registry): WindowsShortcut writes a
// Windows shortcut (.lnk) in the Shell Link binary format of [MS-SHLLINK] itself (ShellLinkHeader; LinkInfo
// with a local base path, or a network share for UNC paths; StringData with description, relative path,
// working directory, arguments and icon location; terminal block) and reads such files back.
using System.Diagnostics;
using System.Text;
using IOPath = System.IO.Path;

namespace WindowsShortcutFactory
{
    /// <summary>Icon file and index of the icon inside it; a plain string converts to (path, 0).</summary>
    public readonly struct IconLocation
    {
        public IconLocation(string path, int index = 0)
        {
            Path = path;
            Index = index;
        }

        public string Path { get; }
        public int Index { get; }
        public bool IsValid => !string.IsNullOrEmpty(Path);

        public static implicit operator IconLocation(string path) => new IconLocation(path);

        public override string ToString() => IsValid ? $"{Path},{Index}" : "";
    }

    /// <summary>
    /// The bytes are built and parsed in managed code, with no call into the Windows shell's
    /// IShellLink COM object, which the library works through. This stub therefore also runs where
    /// that shell is absent.
    /// </summary>
    public sealed class WindowsShortcut : IDisposable
    {
        private static readonly Guid ClsidShellLink = new Guid("00021401-0000-0000-C000-000000000046");

        // LinkFlags ([MS-SHLLINK] 2.1.1)
        private const uint HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80,
            ForceNoLinkInfo = 0x100, HasExpString = 0x200;

        private const int SW_SHOWNORMAL = 1, SW_SHOWMAXIMIZED = 3, SW_SHOWMINNOACTIVE = 7;

        /// <summary>Target of the shortcut.</summary>
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public IconLocation IconLocation { get; set; }
        /// <summary>Comment shown as the shortcut's tooltip.</summary>
        public string Description { get; set; }
        public ProcessWindowStyle ShowCommand { get; set; } = ProcessWindowStyle.Normal;

        /// <summary>Writes the shortcut to <paramref name="fileName"/> (overwriting it).</summary>
        public void Save(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
            if (string.IsNullOrEmpty(Path)) throw new InvalidOperationException("The shortcut has no target Path.");

            var relativo = PercorsoRelativo(IOPath.GetDirectoryName(IOPath.GetFullPath(fileName)), Path);
            // HasLinkTargetIDList is never set, so the target is recorded only in LinkInfo and the
            // relative path. A link saved through the Windows shell usually also carries the
            // target as an item ID list.
            uint flags = HasLinkInfo | IsUnicode;
            if (!string.IsNullOrEmpty(Description)) flags |= HasName;
            if (relativo != null) flags |= HasRelativePath;
            if (!string.IsNullOrEmpty(WorkingDirectory)) flags |= HasWorkingDir;
            if (!string.IsNullOrEmpty(Arguments)) flags |= HasArguments;
            if (IconLocation.IsValid) flags |= HasIconLocation;

            uint attributi = 0, dimensione = 0;
            long creato = 0, letto = 0, scritto = 0;
            try
            {
                if (File.Exists(Path) || Directory.Exists(Path))
                {
                    var info = (FileSystemInfo)(File.Exists(Path) ? new FileInfo(Path) : new DirectoryInfo(Path));
                    attributi = (uint)info.Attributes & 0xFFFF;
                    creato = info.CreationTimeUtc.ToFileTimeUtc();
                    letto = info.LastAccessTimeUtc.ToFileTimeUtc();
                    scritto = info.LastWriteTimeUtc.ToFileTimeUtc();
                    if (info is FileInfo fi) dimensione = (uint)(fi.Length & 0xFFFFFFFF);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                // The target's data are optional in the header: left at zero when it cannot be read.
            }

            using var ms = new MemoryStream();
            using var w = new BinaryWriter(ms, Encoding.Unicode);
            // ShellLinkHeader (2.1), 76 bytes
            w.Write(0x4C);
            w.Write(ClsidShellLink.ToByteArray());
            w.Write(flags);
            w.Write(attributi);
            w.Write(creato);
            w.Write(letto);
            w.Write(scritto);
            w.Write(dimensione);
            w.Write(IconLocation.Index);
            w.Write(ShowCommand switch
            {
                ProcessWindowStyle.Maximized => SW_SHOWMAXIMIZED,
                ProcessWindowStyle.Minimized => SW_SHOWMINNOACTIVE,
                _ => SW_SHOWNORMAL,
            });
            w.Write((ushort)0); // HotKey
            w.Write((ushort)0);
            w.Write(0);
            w.Write(0);

            w.Write(LinkInfo(Path));

            // StringData (2.4), in this order, UTF-16 with a character count
            void Stringa(string s)
            {
                if (s.Length > ushort.MaxValue) throw new InvalidOperationException("Shortcut string too long.");
                w.Write((ushort)s.Length);
                w.Write(Encoding.Unicode.GetBytes(s));
            }
            if ((flags & HasName) != 0) Stringa(Description);
            if ((flags & HasRelativePath) != 0) Stringa(relativo);
            if ((flags & HasWorkingDir) != 0) Stringa(WorkingDirectory);
            if ((flags & HasArguments) != 0) Stringa(Arguments);
            if ((flags & HasIconLocation) != 0) Stringa(IconLocation.Path);

            w.Write(0); // TerminalBlock (2.5)
            w.Flush();

            var cartella = IOPath.GetDirectoryName(IOPath.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(cartella)) Directory.CreateDirectory(cartella);
            File.WriteAllBytes(fileName, ms.ToArray());
        }

        /// <summary>LinkInfo (2.3): a volume and local base path, or a share (CommonNetworkRelativeLink) for UNC paths.
        /// The header is 0x24 bytes long, so the paths are written in Unicode too.</summary>
        private static byte[] LinkInfo(string percorso)
        {
            byte[] Ansi(string s) => Encoding.ASCII.GetBytes(s + "\0"); // non-ASCII chars become '?'; the Unicode copy is exact
            byte[] Uni(string s) => Encoding.Unicode.GetBytes(s + "\0");

            const int headerSize = 0x24;
            var corpo = new MemoryStream();
            var bw = new BinaryWriter(corpo);
            int Posizione() => headerSize + (int)corpo.Position;

            int volumeIdOffset = 0, localBaseOffset = 0, netOffset = 0, suffixOffset, localBaseUniOffset = 0, suffixUniOffset;
            uint linkInfoFlags;
            string suffisso;

            if (percorso.StartsWith(@"\\") && percorso.IndexOf('\\', 2) > 2)
            {
                // \\server\share\rest: NetName is \\server\share, CommonPathSuffix the rest.
                int fineServer = percorso.IndexOf('\\', 2);
                int fineShare = percorso.IndexOf('\\', fineServer + 1);
                var netName = fineShare < 0 ? percorso : percorso.Substring(0, fineShare);
                suffisso = fineShare < 0 ? "" : percorso.Substring(fineShare + 1);
                linkInfoFlags = 0x2; // CommonNetworkRelativeLinkAndPathSuffix

                netOffset = Posizione();
                var netAnsi = Ansi(netName);
                var netUni = Uni(netName);
                const int netHeader = 0x1C; // with NetNameOffsetUnicode and DeviceNameOffsetUnicode
                bw.Write(netHeader + netAnsi.Length + netUni.Length); // CommonNetworkRelativeLinkSize
                bw.Write(0);           // flags: no device name, no provider type
                bw.Write(netHeader);   // NetNameOffset
                bw.Write(0);           // DeviceNameOffset
                bw.Write(0);           // NetworkProviderType
                bw.Write(netHeader + netAnsi.Length); // NetNameOffsetUnicode
                bw.Write(0);           // DeviceNameOffsetUnicode
                bw.Write(netAnsi);
                bw.Write(netUni);
            }
            else
            {
                suffisso = "";
                linkInfoFlags = 0x1; // VolumeIDAndLocalBasePath
                volumeIdOffset = Posizione();
                bw.Write(0x11);   // VolumeIDSize
                bw.Write(percorso.Length > 1 && percorso[1] == ':' ? 3 : 0); // DRIVE_FIXED, or DRIVE_UNKNOWN
                bw.Write(0);      // DriveSerialNumber
                bw.Write(0x10);   // VolumeLabelOffset
                bw.Write((byte)0); // empty label
                localBaseOffset = Posizione();
                bw.Write(Ansi(percorso));
            }

            suffixOffset = Posizione();
            bw.Write(Ansi(suffisso));
            if (linkInfoFlags == 0x1)
            {
                localBaseUniOffset = Posizione();
                bw.Write(Uni(percorso));
            }
            suffixUniOffset = Posizione();
            bw.Write(Uni(suffisso));
            bw.Flush();

            var risultato = new MemoryStream();
            var rw = new BinaryWriter(risultato);
            rw.Write(headerSize + (int)corpo.Length); // LinkInfoSize
            rw.Write(headerSize);
            rw.Write(linkInfoFlags);
            rw.Write(volumeIdOffset);
            rw.Write(localBaseOffset);
            rw.Write(netOffset);
            rw.Write(suffixOffset);
            rw.Write(localBaseUniOffset);
            rw.Write(suffixUniOffset);
            rw.Write(corpo.ToArray());
            rw.Flush();
            return risultato.ToArray();
        }

        /// <summary>Path of <paramref name="destinazione"/> relative to folder <paramref name="cartella"/>, in the
        /// target's separator style (".\x", "..\..\x"); null when the two have no common root.</summary>
        private static string PercorsoRelativo(string cartella, string destinazione)
        {
            char sep = destinazione.Contains('\\') ? '\\' : '/';
            var a = cartella.Split(new[] { '\\', '/' }, StringSplitOptions.None).Where(s => s.Length > 0).ToList();
            var b = destinazione.Split(new[] { '\\', '/' }, StringSplitOptions.None).Where(s => s.Length > 0).ToList();
            bool radiceA = cartella.StartsWith("/") || cartella.StartsWith(@"\"), radiceB = destinazione.StartsWith("/") || destinazione.StartsWith(@"\");
            if (a.Count == 0 || b.Count == 0 || radiceA != radiceB || !string.Equals(a[0], b[0], StringComparison.OrdinalIgnoreCase))
                return null;
            int comuni = 0;
            while (comuni < a.Count && comuni < b.Count - 1 && string.Equals(a[comuni], b[comuni], StringComparison.OrdinalIgnoreCase))
                comuni++;
            var parti = new List<string>();
            if (comuni == a.Count) parti.Add(".");
            for (int i = comuni; i < a.Count; i++) parti.Add("..");
            parti.AddRange(b.Skip(comuni));
            return string.Join(sep.ToString(), parti);
        }

        /// <summary>Reads a .lnk file written in the Shell Link binary format (by this class or by Windows).</summary>
        public static WindowsShortcut Load(string fileName)
        {
            var dati = File.ReadAllBytes(fileName);
            using var r = new BinaryReader(new MemoryStream(dati));
            if (dati.Length < 0x4C || r.ReadInt32() != 0x4C || new Guid(r.ReadBytes(16)) != ClsidShellLink)
                throw new InvalidDataException($"'{fileName}' is not a shell link file.");
            uint flags = r.ReadUInt32();
            r.ReadBytes(4 + 24 + 4); // attributes, times, size
            int iconIndex = r.ReadInt32();
            int showCmd = r.ReadInt32();
            r.ReadBytes(12); // hotkey and reserved

            var sc = new WindowsShortcut
            {
                ShowCommand = showCmd == SW_SHOWMAXIMIZED ? ProcessWindowStyle.Maximized
                    : showCmd == SW_SHOWMINNOACTIVE || showCmd == 2 ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal,
            };

            // The ID list is skipped, not decoded. A link whose target is held only there comes
            // back here with no Path, whereas loading it through the Windows shell derives a
            // file-system path from that list.
            if ((flags & HasLinkTargetIDList) != 0)
                r.BaseStream.Seek(r.ReadUInt16(), SeekOrigin.Current);

            if ((flags & HasLinkInfo) != 0)
            {
                long inizio = r.BaseStream.Position;
                int dimensione = r.ReadInt32();
                if ((flags & ForceNoLinkInfo) == 0)
                    sc.Path = LeggiLinkInfo(dati, (int)inizio);
                r.BaseStream.Position = inizio + dimensione;
            }

            bool unicode = (flags & IsUnicode) != 0;
            string Stringa()
            {
                int n = r.ReadUInt16();
                return unicode ? Encoding.Unicode.GetString(r.ReadBytes(n * 2)) : Encoding.Default.GetString(r.ReadBytes(n));
            }
            string relativo = null, icona = null;
            if ((flags & HasName) != 0) sc.Description = Stringa();
            if ((flags & HasRelativePath) != 0) relativo = Stringa();
            if ((flags & HasWorkingDir) != 0) sc.WorkingDirectory = Stringa();
            if ((flags & HasArguments) != 0) sc.Arguments = Stringa();
            if ((flags & HasIconLocation) != 0) icona = Stringa();

            // ExtraData (2.5): environment-variable forms of the target (0xA0000001) and icon (0xA0000007).
            while (r.BaseStream.Position + 4 <= dati.Length)
            {
                long inizio = r.BaseStream.Position;
                uint dim = r.ReadUInt32();
                if (dim < 4 || inizio + dim > dati.Length) break;
                uint firma = dim >= 8 ? r.ReadUInt32() : 0;
                if ((firma == 0xA0000001 || firma == 0xA0000007) && dim >= 0x314)
                {
                    r.BaseStream.Position = inizio + 8 + 260;
                    var testo = Encoding.Unicode.GetString(r.ReadBytes(520)).Split('\0')[0];
                    var espanso = Environment.ExpandEnvironmentVariables(testo);
                    if (firma == 0xA0000001 && (flags & HasExpString) != 0 && string.IsNullOrEmpty(sc.Path)) sc.Path = espanso;
                    if (firma == 0xA0000007 && string.IsNullOrEmpty(icona)) icona = espanso;
                }
                r.BaseStream.Position = inizio + dim;
            }

            if (string.IsNullOrEmpty(sc.Path) && !string.IsNullOrEmpty(relativo))
                sc.Path = IOPath.GetFullPath(IOPath.Combine(IOPath.GetDirectoryName(IOPath.GetFullPath(fileName)), relativo));
            if (!string.IsNullOrEmpty(icona))
                sc.IconLocation = new IconLocation(icona, iconIndex);
            return sc;
        }

        private static string LeggiLinkInfo(byte[] d, int inizio)
        {
            int Int(int offset) => BitConverter.ToInt32(d, inizio + offset);
            string Ansi(int offset)
            {
                int s = inizio + offset, e = s;
                while (e < d.Length && d[e] != 0) e++;
                return Encoding.Default.GetString(d, s, e - s);
            }
            string Uni(int offset)
            {
                int s = inizio + offset, e = s;
                while (e + 1 < d.Length && (d[e] != 0 || d[e + 1] != 0)) e += 2;
                return Encoding.Unicode.GetString(d, s, e - s);
            }

            int headerSize = Int(4);
            uint lflags = (uint)Int(8);
            bool conUnicode = headerSize >= 0x24;
            string suffisso = conUnicode && Int(0x20) != 0 ? Uni(Int(0x20)) : (Int(0x18) != 0 ? Ansi(Int(0x18)) : "");

            if ((lflags & 0x1) != 0)
            {
                var baseLocale = conUnicode && Int(0x1C) != 0 ? Uni(Int(0x1C)) : Ansi(Int(0x10));
                return baseLocale + suffisso;
            }
            if ((lflags & 0x2) != 0)
            {
                int net = Int(0x14);
                int netNameOffset = Int(net + 8);
                var netName = netNameOffset > 0x14 && Int(net + 0x14) != 0 ? Uni(net + Int(net + 0x14)) : Ansi(net + netNameOffset);
                if (suffisso.Length == 0) return netName;
                return netName.EndsWith(@"\") ? netName + suffisso : netName + @"\" + suffisso;
            }
            return null;
        }

        public void Dispose()
        {
            // Nothing to release: the file is written and read in one go.
        }
    }
}
