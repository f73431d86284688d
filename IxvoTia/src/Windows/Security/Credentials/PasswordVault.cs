/*
 * Stores passwords keyed by resource and user name. PasswordVault first tries the Secret Service,
 * reached through libsecret via P/Invoke with a hand-built schema and GHashTable attributes. It
 * falls back to a JSON file when the library is missing, a call reports an error, or a store
 * returns false. Retrieve looks in the Secret Service and then in the file, so an entry written to
 * either place is found, and Remove clears both. After the first Secret Service error, every later
 * call in the process uses only the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using Acheron;

namespace Windows.Security.Credentials
{
    //
    // Windows.Security.Credentials, signature-only: PasswordCredential and
    // PasswordVault over the Secret Service through libsecret. GNOME Keyring and
    // KeePassXC both speak it; where no provider answers, the credentials go to a
    // per-user file in the data directory, mode 0600.
    //
    public sealed class PasswordCredential
    {
        public string? Resource { get; set; }
        public string? UserName { get; set; }
        public string? Password { get; set; }

        public PasswordCredential()
            : this("", "", "")
        {
        }

        public PasswordCredential(string resource, string userName, string password)
        {
            Resource = resource;
            UserName = userName;
            Password = password;
        }

        /// <summary>
        /// Does nothing, because Retrieve has already filled in Password.
        /// </summary>
        public void RetrievePassword()
        {
            // Retrieve already reads the secret.
        }
    }

    public sealed class PasswordVault
    {
        // 0x80070490 HRESULT_FROM_WIN32(ERROR_NOT_FOUND), the error a missing
        // credential surfaces as.
        private const int elementNotFound = unchecked((int)0x80070490);

        public void Add(PasswordCredential credential)
        {
            // A false result, whether from an unavailable service, an error or a zero return,
            // sends the credential to the file instead.
            if (Secrets.store(credential.Resource!, credential.UserName!, credential.Password!))
            {
                return;
            }
            FileStore.set(credential.Resource!, credential.UserName!, credential.Password!);
        }

        public PasswordCredential Retrieve(string resource, string userName)
        {
            // A lookup that finds nothing or fails gives null, which falls through to the file
            // store.
            var password = Secrets.available ? Secrets.lookup(resource, userName) : null;
            password ??= FileStore.get(resource, userName);
            if (password is null)
            {
                throw new COMException("Element not found.", elementNotFound);
            }
            return new PasswordCredential(resource, userName, password);
        }

        public void Remove(PasswordCredential credential)
        {
            // Both stores are cleared, since Add may have put the credential in either one.
            if (Secrets.available)
            {
                Secrets.clear(credential.Resource!, credential.UserName!);
            }
            FileStore.remove(credential.Resource!, credential.UserName!);
        }

        // -- The Secret Service, spoken through libsecret's C interface --

        private static class Secrets
        {
            private const string libsecret = "libsecret-1.so.0";
            private const string glib = "libglib-2.0.so.0";

            // SecretSchema: a name pointer, flags, 32 attributes of a name pointer and
            // a type, and reserved fields -- 592 bytes on x64. Zeroed attribute types
            // are strings, and the reserved fields stay zeroed.
            private static readonly IntPtr schema = makeSchema();

            /// <summary>
            /// Cleared by failed on the first error and never set back, which makes available false
            /// for the rest of the process.
            /// </summary>
            private static bool reachable = true;

            public static bool available => schema != IntPtr.Zero && reachable;

            private static IntPtr makeSchema()
            {
                try
                {
                    // Loading libsecret up front turns its absence into a zero schema instead of a
                    // DllNotFoundException at the first call.
                    NativeLibrary.Load(libsecret);
                }
                catch (DllNotFoundException)
                {
                    Console.WriteLine("PasswordVault: libsecret is not installed; credentials go to a private file");
                    return IntPtr.Zero;
                }
                // Zeroing all 592 bytes leaves the flags at 0 and every attribute type as string.
                // It also leaves a null name in the entry after the two attributes, which ends
                // libsecret's attribute list.
                var block = Marshal.AllocHGlobal(592);
                for (var index = 0; index < 592; index++)
                {
                    Marshal.WriteByte(block, index, 0);
                }
                // These strings are never freed, because the schema keeps pointing at them for the
                // life of the process.
                Marshal.WriteIntPtr(block, 0, Marshal.StringToHGlobalAnsi("com.misaren.mitra.Credential"));
                // Attributes start at offset 16, after the name pointer and the padded flags. Each
                // takes 16 bytes, a name pointer plus a type padded to pointer size, so the second
                // sits at offset 32.
                Marshal.WriteIntPtr(block, 16, Marshal.StringToHGlobalAnsi("resource"));
                Marshal.WriteIntPtr(block, 32, Marshal.StringToHGlobalAnsi("account"));
                return block;
            }

            // GHashTables are this boundary's marshaller: two string entries each.
            [DllImport(libsecret, EntryPoint = "secret_password_storev_sync")]
            private static extern int secret_password_storev_sync(
                IntPtr schema, IntPtr attributes, string? collection, string label,
                string password, IntPtr cancellable, out IntPtr error);

            [DllImport(libsecret, EntryPoint = "secret_password_lookupv_sync")]
            private static extern IntPtr secret_password_lookupv_sync(
                IntPtr schema, IntPtr attributes, IntPtr cancellable, out IntPtr error);

            [DllImport(libsecret, EntryPoint = "secret_password_clearv_sync")]
            private static extern int secret_password_clearv_sync(
                IntPtr schema, IntPtr attributes, IntPtr cancellable, out IntPtr error);

            [DllImport(libsecret, EntryPoint = "secret_password_free")]
            private static extern void secret_password_free(IntPtr password);

            [DllImport(glib, EntryPoint = "g_hash_table_new")]
            private static extern IntPtr g_hash_table_new(IntPtr hash, IntPtr equal);

            [DllImport(glib, EntryPoint = "g_hash_table_insert")]
            private static extern void g_hash_table_insert(IntPtr table, IntPtr key, IntPtr value);

            [DllImport(glib, EntryPoint = "g_hash_table_unref")]
            private static extern void g_hash_table_unref(IntPtr table);

            [DllImport(glib, EntryPoint = "g_error_free")]
            private static extern void g_error_free(IntPtr error);

            // `message` is GError's third field, a C string at byte offset 8.
            private static bool failed(IntPtr error)
            {
                // A zero error pointer means success and leaves reachable unchanged.
                if (error == IntPtr.Zero)
                {
                    return false;
                }
                var message = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(error, 8)) ?? "";
                g_error_free(error);
                Console.WriteLine("PasswordVault: the Secret Service failed (" + message + "); credentials go to a private file");
                // From here on available is false, so later store, lookup and clear calls skip the
                // Secret Service.
                reachable = false;
                return true;
            }

            private static T withAttributes<T>(string resource, string account, Func<IntPtr, T> call)
            {
                var glibLibrary = NativeLibrary.Load(glib);
                // g_str_hash and g_str_equal compare keys by string content. No destroy functions
                // are passed, so unref leaves the strings for the finally block to free.
                var table = g_hash_table_new(
                    NativeLibrary.GetExport(glibLibrary, "g_str_hash"),
                    NativeLibrary.GetExport(glibLibrary, "g_str_equal"));
                var pairs = new[]
                {
                    Marshal.StringToCoTaskMemUTF8("resource"), Marshal.StringToCoTaskMemUTF8(resource),
                    Marshal.StringToCoTaskMemUTF8("account"), Marshal.StringToCoTaskMemUTF8(account),
                };
                try
                {
                    g_hash_table_insert(table, pairs[0], pairs[1]);
                    g_hash_table_insert(table, pairs[2], pairs[3]);
                    // The table and its strings are valid only while call runs; they are released
                    // in the finally block even if it throws.
                    return call(table);
                }
                finally
                {
                    g_hash_table_unref(table);
                    foreach (var pair in pairs)
                    {
                        Marshal.FreeCoTaskMem(pair);
                    }
                }
            }

            public static bool store(string resource, string account, string password)
            {
                if (!available)
                {
                    return false;
                }
                return withAttributes(resource, account, attributes =>
                {
                    // A null collection lets libsecret choose its default collection; the label
                    // becomes the item's display name.
                    var stored = secret_password_storev_sync(schema, attributes, null,
                        "Mitra: " + resource, password, IntPtr.Zero, out var error);
                    // failed runs first, so an error is freed and logged even when stored is
                    // nonzero.
                    return !failed(error) && stored != 0;
                });
            }

            // Returns the secret, or null when the Secret Service has no item for
            // the pair or could not be asked.
            public static string? lookup(string resource, string account)
            {
                return withAttributes(resource, account, attributes =>
                {
                    var secret = secret_password_lookupv_sync(schema, attributes, IntPtr.Zero, out var error);
                    if (failed(error) || secret == IntPtr.Zero)
                    {
                        return null;
                    }
                    try
                    {
                        // The native secret is copied into a managed string before
                        // secret_password_free releases it.
                        return Marshal.PtrToStringUTF8(secret);
                    }
                    finally
                    {
                        secret_password_free(secret);
                    }
                });
            }

            public static void clear(string resource, string account)
            {
                withAttributes(resource, account, attributes =>
                {
                    secret_password_clearv_sync(schema, attributes, IntPtr.Zero, out var error);
                    // The result is only used for failed's side effects of logging and marking the
                    // service unreachable; Remove clears the file entry either way.
                    return failed(error);
                });
            }
        }

        // -- the fallback: Acheron's directory, one file, mode 0600 --

        private static class FileStore
        {
            /// <summary>
            /// Makes each read-modify-write run one at a time within this process, so two
            /// concurrent set or remove calls cannot lose an entry.
            /// </summary>
            private static readonly object gate = new();

            private static string path => Path.Combine(Acheron.AcheronApp.directory, "credentials.json");

            private static Dictionary<string, string> read()
            {
                try
                {
                    // A missing file, an unreadable file and invalid JSON all read as an empty
                    // store, so the next set writes a fresh file holding only the new entry.
                    return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        ?? new Dictionary<string, string>();
                }
                catch (Exception)
                {
                    return new Dictionary<string, string>();
                }
            }

            private static void write(Dictionary<string, string> entries)
            {
                Directory.CreateDirectory(Acheron.AcheronApp.directory);
                var file = path + ".tmp";
                // The empty temporary file gets mode 0600 before any password is written into it,
                // and the move then replaces the previous file with it.
                File.WriteAllText(file, "");
                File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                File.WriteAllText(file, JsonSerializer.Serialize(entries));
                File.Move(file, path, overwrite: true);
            }

            /// <summary>
            /// Joins the two parts with a newline between them: resource mail and account ann give
            /// mail, a newline, then ann.
            /// </summary>
            private static string key(string resource, string account) => resource + "\n" + account;

            public static string? get(string resource, string account)
            {
                lock (gate)
                {
                    return read().TryGetValue(key(resource, account), out var password) ? password : null;
                }
            }

            public static void set(string resource, string account, string password)
            {
                lock (gate)
                {
                    var entries = read();
                    entries[key(resource, account)] = password;
                    write(entries);
                }
            }

            public static void remove(string resource, string account)
            {
                lock (gate)
                {
                    var entries = read();
                    // The file is rewritten only when an entry was actually removed.
                    if (entries.Remove(key(resource, account)))
                    {
                        write(entries);
                    }
                }
            }
        }
    }
}
