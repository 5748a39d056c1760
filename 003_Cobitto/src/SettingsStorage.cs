/*
 * Reads and writes settings through Core's local store and mirrors each write to the server's
 * key-value store. Every completed remote write records a LastUpdated stamp in UTC ticks.
 * Synchronize compares the local and remote stamps and then uploads, downloads or does nothing.
 */
using System;
using System.Collections.Generic;
using Cyvanix.Cobitto.Net;
using UnityEngine;

public class SettingsStorage {
  /// <summary>
  /// A missing or unparsable value yields tick 0, which equals DateTime.MinValue.
  /// </summary>
  public DateTime GetDateTime(string key) {
    try {
      return new DateTime(long.Parse(GetString(key, "0")));
    } catch {
      return new DateTime(0);
    }
  }
  public void SetDateTime(string key, DateTime value) {
    SetString(key, value.Ticks.ToString());
  }
  public string GetString(string key, string defaultValue) {
    return Core.LoadString(key, defaultValue);
  }
  public void SetString(string key, string value) {
    Core.SaveString(key, value);
    // The stamp is written once the remote call returns, whatever its result or error.
    Core.Client.EditKeyValue(key, value, delegate (Result<Dictionary<string,string>> react, Exception ex) {
      WriteLastUpdated();
    });
  }
  private void WriteLastUpdated() {
    Core.EnqueueTask(delegate () {
      var now = DateTime.UtcNow;
      var lastUpdated = "LastUpdated";
      Core.SaveString(lastUpdated, now.Ticks.ToString());
      Core.Client.EditKeyValue(lastUpdated, now.Ticks.ToString(), delegate (Result<Dictionary<string, string>> react, Exception ex) {
      });
    });
  }
  /// <summary>
  /// 同期する。
  /// ローカルとリモートとでタイムスタンプ(LastUpdated)を比較し、
  /// リモートがローカルより新しければダウンロードし、ローカルの方が新しければ保存する。
  /// </summary>
  public void Synchronize(React<Dictionary<string,string>> react) {
    Debug.Log("Try to synchronize settings");
    Core.Client.GetKeyValues(null, delegate (Result<Dictionary<string,string>> react2, Exception ex2) {
      Core.EnqueueTask(delegate() {
        if (Core.Test(react2, ex2)) {
          // 先にタイムスタンプを比べる。
          DateTime remoteLastUpdated = DateTime.MinValue;
          try {
            string remoteLastUpdatedText = null;
            if (react2.Content.TryGetValue("LastUpdated", out remoteLastUpdatedText)) {
              remoteLastUpdated = new DateTime(long.Parse(remoteLastUpdatedText));
            }
          } catch {}
          var localLastUpdated = GetDateTime("LastUpdated");
          // Example: remote 100 ticks against local 50 gives +1 and downloads; the reverse gives
          // -1 and uploads.
          switch (Math.Sign((remoteLastUpdated - localLastUpdated).Ticks)) {
          case -1:
            Debug.Log("Sync settings: Local is newer: Uploading.");
            // Edits made while the remote was out of reach never got there, so each remote key
            // is sent its local value again, with a new stamp after it.
            foreach (var item in react2.Content) {
              if (item.Key != "LastUpdated") SetString(item.Key, GetString(item.Key, item.Value));
            }
            Save();
            break;
          case +0:
            Debug.Log("Sync settings: Local equals remote as LastUpdate: Skipped.");
            break;
          case +1:
            Debug.Log("Sync settings: Local is older: Downloading.");
            // LastUpdated is included in the copy, so afterwards the local stamp equals the remote
            // one.
            foreach (var item in react2.Content) {
              Core.SaveString(item.Key, item.Value);
            }
            PlayerPrefs.Save();
            break;
          }
        }
        // The callback runs on Core's task queue whether or not the fetch succeeded.
        react(react2, ex2);
      });
    });
  }
  /// <summary>
  /// Overwrites every local key that the server returns, without comparing stamps.
  /// </summary>
  public void Load() {
    Core.Client.GetKeyValues(null, delegate (Result<Dictionary<string,string>> react, Exception ex) {
      Core.EnqueueTask(delegate () {
        if (Core.Test(react, ex)) {
          foreach (var item in react.Content) {
            Core.SaveString(item.Key, item.Value);
          }
          PlayerPrefs.Save();
        }
      });
    });
  }
  public void Save() {
    PlayerPrefs.Save();
  }
}
