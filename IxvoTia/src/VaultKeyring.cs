using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Acheron;
using Windows.Security.Credentials;

namespace IxvoTia
{
// Syncs the vault key across every account device: each device registers its
// public key, so a device that holds the key can hand it to another. The key
// arrives sealed (`VaultKeyShare.seal`), and the holder is shown the
// verification code the arriving device displays.
public static class VaultKeyring
{
    private const string service = "com.misaren.mitra.vault";
    private const string deviceAccount = "device-key";
    private const int elementNotFound = -2147023728;

    // MARK: - Own key

    // Created once and kept: a lost key just means asking every existing device
    // to approve a newcomer.
    public static byte[] deviceKey
    {
      get
      {
        // Holding the lock across the read and the create means two callers can't both find no key
        // and each store a different one.
        lock (gate)
        {
          try
          {
            PasswordCredential credential = new PasswordVault().Retrieve(service, deviceAccount);
            credential.RetrievePassword();
            return Convert.FromBase64String(credential.Password);
          }
          catch(Exception error)
          {
            // Only a missing entry leads on to creating a key; any other failure returns null, so
            // a vault that is locked or unavailable never has its stored key replaced by a fresh
            // one.
            if(error.HResult == elementNotFound) { }   // no key yet — create one
            else return null;                          // locked or unavailable — leave it be
          }

          // 32 random bytes, kept as Base64 in the password vault and read back by the same path
          // above.
          byte[] key = RandomNumberGenerator.GetBytes(32);
          try
          {
            new PasswordVault().Add(new PasswordCredential(service, deviceAccount, Convert.ToBase64String(key)));
            return key;
          }
          catch(Exception) { return null; }
        }
      }
    }

    // Settings can list this device's public key — it is not a secret, and it
    // matches what other devices verify.
    public static string publicKey
    {
      get
      {
        byte[] key = deviceKey;
        return key == null ? null : Convert.ToBase64String(HPKE.publicKey(key));
      }
    }

    public static string verificationCode
    {
      get
      {
        byte[] key = deviceKey;
        return key == null ? null : VaultKeyShare.verificationCode(HPKE.publicKey(key));
      }
    }

    // The id of the account key this device holds.
    public static string heldKeyId
    {
      get
      {
        try
        {
          byte[] key = VaultCrypto.keys().FirstOrDefault();
          return key == null ? null : VaultKeyShare.keyId(key);
        }
        catch(Exception) { return null; }   // locked — the sync reads nothing until it unlocks
      }
    }

    // The most recently seen other device that holds the account key. Never
    // this device's own entry.
    public static AccountDevice holder(DaltaliaUser user)
    {
      return user.devices
        .Where(device => device.id != DaltaliaAPI.deviceId
                      && device.vaultKeyId != null
                      && device.vaultKeyId == user.vaultKeyId)
        .MaxBy(device => device.lastSeen ?? Date.distantPast);
    }

    static readonly object gate = new object();
    static bool busy;
    /// <summary>
    /// Device ids turned down with Not Now; the set lives only in memory, so those devices are
    /// offered again after a restart.
    /// </summary>
    static readonly HashSet<string> notNow = new HashSet<string>();

    // MARK: - Sync

    public static void refresh()
    {
      DispatchQueue.main.async(async () =>
      {
        DaltaliaUser user = Observers.user.user?.raw;
        // The busy flag lets only one sync run at a time; a refresh that arrives mid-sync is
        // dropped, not queued.
        if(busy || MitraDelegate.appReady == false || user == null || Observers.user.userId.Length == 0) return;
        busy = true;

        try
        {
          string accountKeyId = user.vaultKeyId;
          if(accountKeyId == null) { await claim(); return; }          // first device to hold a key
          // Only tries a box addressed to the current account key; with no such box, the check
          // below ends this sync.
          if(heldKeyId != accountKeyId) adopt(user, accountKeyId);     // the current account key, from a sealed box
          if(heldKeyId != accountKeyId) return;                        // don't have it — another device still does

          // Approving and resealing run only once this device holds the current account key, so it
          // never seals or re-encrypts under a stale one.
          approve(user, accountKeyId);
          await reseal(accountKeyId);
        }
        catch(Exception error)
        {
          Log.print("VaultKeyring: " + error.Message);
        }
        finally
        {
          busy = false;
        }
      });
    }

    // No account key yet: register the legacy key's id as the account key, then
    // sync permissions.
    static async Task claim()
    {
      byte[] legacyKey = VaultCrypto.legacyKey;
      if(legacyKey == null) return;
      await DaltaliaAPI.claimVaultKey(VaultKeyShare.keyId(legacyKey));
      DaltaliaAPI.syncPermissions(null, null);
    }

    // Offers the account key to a device seen in the last two weeks that doesn't
    // hold it yet. Shown with the code the arriving device displays.
    static void approve(DaltaliaUser user, string accountKeyId)
    {
      // 1209600 seconds is 14 × 24 × 3600, which is two weeks.
      Date recent = Date.now - 1209600.0;   // two weeks

      // Only while active, and never over a dialog that's already on screen.
      if(ApplicationLifecycle.applicationState == ApplicationState.active
        && AEWindow.current?.XamlRoot is Microsoft.UI.Xaml.XamlRoot xamlRoot
        && Microsoft.UI.Xaml.Media.VisualTreeHelper.GetOpenPopupsForXamlRoot(xamlRoot)
             .Any(popup => popup.Child is Microsoft.UI.Xaml.Controls.ContentDialog) == false)
      {
        byte[] key = VaultCrypto.keys().FirstOrDefault();
        if(key == null) return;

        foreach(AccountDevice device in user.devices)
        {
          // Skips this device, devices dismissed with Not Now, devices not seen within two weeks,
          // devices that hold the key or already have a box for it, and devices with no public
          // key.
          if(device.id == DaltaliaAPI.deviceId
            || notNow.Contains(device.id)
            || (device.lastSeen ?? Date.distantPast) <= recent
            || device.vaultKeyId == accountKeyId || device.vaultKeyBoxKid == accountKeyId
            || device.vaultPublicKey is string identity == false) continue;

          byte[] arriving;
          string box;
          try
          {
            arriving = Convert.FromBase64String(identity);
            // The box is sealed before the dialog is shown, so a device whose public key won't
            // decode or seal never gets a prompt.
            box = VaultKeyShare.seal(key, arriving, Observers.user.userId, device.id);
          }
          catch(Exception) { continue; }

          new Alert(StringAcheron.format("Allow “%@” to use your saved logins?".localized, DevicesViewController.name(device)),
            StringAcheron.format("Make sure it shows this code:\n%@".localized,
              VaultKeyShare.verificationCode(arriving)))
          .addAction("Not Now".localized, Alert.ActionStyle.cancel, () => notNow.Add(device.id))
          .addAction("Allow".localized, Alert.ActionStyle.@default, () => grant(device.id, accountKeyId, box))
          .present();
          // Only the first eligible device is shown, even if later ones also qualify.
          return;   // one dialog at a time — the next sync brings the next
        }
      }
    }

    static void grant(string deviceId, string keyId, string box)
    {
      DispatchQueue.main.async(async () =>
      {
        try
        {
          await DaltaliaAPI.grantVaultKey(deviceId, keyId, box);
          // Polls right after granting so the new box shows up in the user's devices without
          // waiting.
          Daltalia.deltaPoller.poll(null);
        }
        catch(Exception error)
        {
          Log.print("VaultKeyring: " + error.Message);   // retried on the next sync
        }
      });
    }

    // Pulls the account key out of the box waiting for this device and holds it.
    static void adopt(DaltaliaUser user, string accountKeyId)
    {
      AccountDevice own = user.devices.FirstOrDefault(device => device.id == DaltaliaAPI.deviceId);
      if(own == null || own.vaultKeyBoxKid != accountKeyId) return;
      if(own.vaultKeyBox is string box == false) return;
      if(deviceKey is byte[] ownKey == false) return;

      // The box is opened with this device's own key, its user id and its device id, which match
      // what the holder passed to seal.
      VaultCrypto.storeSharedKey(VaultKeyShare.open(box, accountKeyId, ownKey, Observers.user.userId, DaltaliaAPI.deviceId));
      DaltaliaAPI.syncPermissions(null, null);
    }

    // Once per account key: re-seal the rows under the legacy key with the
    // account key — one upload, once.
    static async Task reseal(string accountKeyId)
    {
      string done = "vaultResealed." + Observers.user.userId;
      // The stored flag is keyed per user and holds the account key id, so a new account key
      // resets it and the upload runs once more.
      if(Acheron.UserDefaults.standard.@string(done) == accountKeyId) return;

      byte[] key = VaultCrypto.sharedKey;
      if(key == null) return;
      byte[] legacyKey = VaultCrypto.legacyKey;
      // Skipped when the legacy key is itself the account key, since those rows are already under
      // it.
      if(legacyKey == null || VaultKeyShare.keyId(legacyKey) == accountKeyId) return;

      await DaltaliaAPI.resealVault(legacyKey, key);
      // The flag is set only after the upload succeeds; if the upload throws, the next sync tries
      // again.
      Acheron.UserDefaults.standard.@set(accountKeyId, done);
    }
}
}
