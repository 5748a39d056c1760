/*
 * Describes one entry of an item list: its display data, optional callbacks that are evaluated on
 * each read, and a click action that is deferred through Core's task queue. The static members
 * build entries with level 0 whose GUI delegate makes a single GUILayout call. A flat list of such
 * entries can therefore open and close layout groups in order, as long as each Begin entry is
 * later followed by its matching End entry. Other static members build close buttons that shut the
 * current dialog. ItemList holds these entries with a selected index and a column count, asks Core
 * to reset the selection whenever the list is replaced, and hands drawing to Core.OnListGUIDirect.
 */
using System;
using System.Collections.Generic;
using Cyvanix.Cobitto.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Cyvanix.Cobitto {
  public class ItemFolder {
    private string name;
    public GUIStyle Style;
    public GUIStyle FocusedStyle;
    public Texture Thumbnail;
    public List<ItemFolder> Folders;
    public DocumentLink Link;
    public string[] IncludingKeywords;
    public string[] ExcludingKeywords;
    public System.Action Click;
    /// <summary>If not null, build item list with this GUI.</summary>
    public ItemListGUIHandler ListGUI;
    /// <summary>If not null, build item with this GUI.</summary>
    public ItemFolderGUIHandler GUI;
    public object Tag;
    /// <summary>
    /// Level compared by TestStop; every layout helper below uses 0 and the close buttons use 2.
    /// </summary>
    public int Stop;
    public GetHandler<string> GetName;
    public GetHandler<bool> IsEnabled;
    public GetHandler<bool> IsCollapsed;
    public float? Width;
    public float? Height;
    public Rect? Rect;
    public ItemFolder(int stop = 2) {
      Stop = stop;
    }
    /// <summary>
    /// The enum's numeric value becomes the Stop level.
    /// </summary>
    public ItemFolder(ItemType type) : this((int)type) {
    }
    public ItemFolder(Net.FolderType type) : this((int)type) {
    }
    #region property
    /// <summary>
    /// When GetName is set it takes priority on every read, so a name assigned through the setter
    /// is stored but not returned.
    /// </summary>
    public string Name {
      set {
        name = value;
      }
      get {
        if (GetName != null) {
          return GetName(); // Decided
        } else {
          return name; // default
        }
      }
    }
    #endregion
    #region accessor
    /// <summary>
    /// Enabled is true unless an IsEnabled callback is set and returns false.
    /// </summary>
    public bool Enabled {
      get {
        return IsEnabled != null ? IsEnabled() : true;
      }
    }
    #endregion
    #region method
    /// <summary>
    /// The click is queued rather than run, so Click executes whenever Core next drains its task
    /// queue, not inside the current GUI call.
    /// </summary>
    public void PerformClick() {
      Core.EnqueueTask(delegate () {
        PerformClickImmediate();
      });
    }
    /// <summary>
    /// The current event is consumed before the key check, so it is marked used even when Click is
    /// then skipped.
    /// </summary>
    protected void PerformClickImmediate() {
      if (this.Click != null) {
        if (Event.current != null) {
          Event.current.Use();
        }
        Debug.Log(string.Format("Core.PerformClick: item name={0}, type={1}, keyCode={2}", this.Name, Event.current == null ? string.Empty : Event.current.type.ToString(), Event.current == null ? string.Empty : Event.current.keyCode.ToString()));
        // A click from a key is dropped unless its KeyCode sorts at or after JoystickButton0.
        // Click still runs when there is no event or the event carries KeyCode.None.
        if (Event.current != null && Event.current.keyCode != KeyCode.None && Event.current.keyCode < KeyCode.JoystickButton0) {
          return;
        }
        this.Click();
      }
    }
    #endregion
    #region abstract method
    /// <summary>
    /// Draws only through the GUI delegate, and its boolean result is ignored here.
    /// </summary>
    public virtual void OnGUI(bool selected) {
      if (GUI != null) {
        GUI(this, selected);
      }
    }
    #endregion
    #region misc
    /// <summary>
    /// Returns true if the item is equipped.
    /// This method allows nullable params.
    /// </summary>
    public bool IsEquipped(List<DocumentLink> aspects) {
      // Returns false for a null list or an entry without a Link; otherwise an entry counts as
      // equipped when any link in the list has the same Id.
      if (aspects == null) {
        return false;
      }
      if (this.Link == null) {
        return false;
      }
      return aspects.Exists(delegate (Cyvanix.Cobitto.DocumentLink link) {
        return link.Id == this.Link.Id;
      });
    }
    /// <summary>
    /// Each read builds a new entry, so the pairing with EndHorizontal depends only on where both
    /// entries sit in the list.
    /// </summary>
    public static ItemFolder BeginHorizontal {
      get {
        return new ItemFolder(0) {
          GUI = delegate (ItemFolder item, bool selected) {
            GUILayout.BeginHorizontal();
            return false;
          }
        };
      }
    }
    public static ItemFolder EndHorizontal {
      get {
        return new ItemFolder(0) {
          GUI = delegate (ItemFolder item, bool selected) {
            GUILayout.EndHorizontal();
            return false;
          }
        };
      }
    }
    public static ItemFolder BeginVertical(params GUILayoutOption[] options) {
      return new ItemFolder(0) {
        GUI = delegate (ItemFolder item, bool selected) {
          GUILayout.BeginVertical(options);
          return false;
        }
      };
    }
    public static ItemFolder BeginVertical(GUIStyle style, params GUILayoutOption[] options) {
      return new ItemFolder(0) {
        GUI = delegate (ItemFolder item, bool selected) {
          GUILayout.BeginVertical(style, options);
          return false;
        }
      };
    }
    /// <summary>
    /// Width and height are captured when the entry is built, and an EndScrollView entry must
    /// follow later in the same list.
    /// </summary>
    public static ItemFolder BeginScrollView(float width, float height) {
      // Each instance keeps the offset its view was scrolled to.
      Vector2 scrollPosition = Vector2.zero;
      return new ItemFolder(0) {
        GUI = delegate (ItemFolder item, bool selected) {
          scrollPosition = GUILayout.BeginScrollView(scrollPosition, new GUILayoutOption[]{GUILayout.Width(width), GUILayout.Height(height)});
          return false;
        }
      };
    }
    public static ItemFolder EndScrollView {
      get {
        return new ItemFolder(0) {
          GUI = delegate (ItemFolder item, bool selected) {
            GUILayout.EndScrollView();
            return false;
          }
        };
      }
    }
    /// <summary>
    /// The rect is captured when the entry is built; pair it with a later EndArea entry.
    /// </summary>
    public static ItemFolder BeginArea(Rect rect) {
      return new ItemFolder(0) {
        GUI = delegate (ItemFolder item, bool selected) {
          GUILayout.BeginArea(rect);
          return false;
        }
      };
    }
    public static ItemFolder BeginArea(Rect rect, GUIStyle style) {
      return new ItemFolder(0) {
        GUI = delegate (ItemFolder item, bool selected) {
          GUILayout.BeginArea(rect, style);
          return false;
        }
      };
    }
    public static ItemFolder EndArea {
      get {
        return new ItemFolder(0) {
          GUI = delegate (ItemFolder item, bool selected) {
            GUILayout.EndArea();
            return false;
          }
        };
      }
    }
    public static ItemFolder BeginVertical(float width, float height) {
      return new ItemFolder(0) {
        GUI = delegate (ItemFolder item, bool selected) {
          GUILayout.BeginVertical(new GUILayoutOption[]{GUILayout.Width(width), GUILayout.Height(height)});
          return false;
        }
      };
    }
    public static ItemFolder EndVertical {
      get {
        return new ItemFolder(0) {
          GUI = delegate (ItemFolder item, bool selected) {
            GUILayout.EndVertical();
            return false;
          }
        };
      }
    }
    public static ItemFolder Space(float pixels) {
      return new ItemFolder(0) {
        GUI = delegate (ItemFolder item, bool selected) {
          GUILayout.Space(pixels);
          return false;
        }
      };
    }
    public static ItemFolder FlexibleSpace {
      get {
        return new ItemFolder(0) {
          GUI = delegate (ItemFolder item, bool selected) {
            GUILayout.FlexibleSpace();
            return false;
          }
        };
      }
    }
    /// <summary>
    /// Collapsed entries always fail. Otherwise, with Stop 2, levels 1 and 2 pass and 3 fails, and
    /// a layout entry (Stop 0) passes only at levels 0 and below.
    /// </summary>
    public bool TestStop(int stopLevel) {
      if (this.IsCollapsed != null && this.IsCollapsed()) {
        return false;
      }
      return Stop >= stopLevel;
    }
    #endregion

    #region Pre-made instance
    /// <summary>
    /// The dialog is closed before react runs, and a null react is allowed.
    /// </summary>
    public static ItemFolder CloseDialog(System.Action react) {
      return new ItemFolder(2) {
        Name = TextResource.button_cancel,
        Rect = new Rect(1488, 188, 96, 96),
        Style = Core.ResourcesScript.CloseStyle,
        FocusedStyle = Core.ResourcesScript.CloseFocusedStyle,
        ListGUI = Core.CloseGUI,
        Click = delegate () {
          Debug.Log("button_cancel clicked.");
          Core.CloseDialog();
          if (react != null) {
            react();
          }
        },
      };
    }
    /// <summary>
    /// No FocusedStyle is set here, so GetStyle returns Style whether or not the button is focused.
    /// </summary>
    public static ItemFolder Close {
      get {
        return new ItemFolder(2) {
          Name = TextResource.button_cancel,
          Rect = new Rect(1488, 188, 96, 96),
          Style = Core.ResourcesScript.CloseStyle,
          ListGUI = Core.CloseGUI,
          Click = delegate () {
            Debug.Log("button_cancel clicked.");
            Core.CloseDialog();
          },
        };
      }
    }
    /// <summary>
    /// For the Dialog GUI.
    /// </summary>
    public static ItemFolder BeginDialogButtonsArea {
      get {
        // A band the full width of the screen along the bottom 288 units; for example, with
        // Core.Height 1080 it starts at y 792. It needs a later EndArea entry.
        return BeginArea(new Rect(0, Core.Height - 288, Core.Width, 288));
      }
    }
    #endregion
    #region helper method
    /// <summary>
    /// Falls back to Style when no FocusedStyle exists, so callers always get one of the two
    /// styles, which may still be null.
    /// </summary>
    public GUIStyle GetStyle(bool focused) {
      if (this.FocusedStyle == null) {
        return this.Style;
      } else {
        return focused ? this.FocusedStyle : this.Style;
      }
    }
    #endregion
  } // class
  public class ItemList {
    private List<ItemFolder> items;
    public int SelectedIndex;
    public int Columns;
    public ItemList(int columns = 1) {
      Columns = columns;
    }
    #region property
    /// <summary>
    /// Assigning null stores null without touching SelectedIndex; any other list makes Core adjust
    /// SelectedIndex in place.
    /// </summary>
    public List<ItemFolder> Items {
      set {
        items = value;
        if (items != null) {
          try {
            Core.ResetSelection(items, ref SelectedIndex, 1, 1);
          } catch (System.Exception e) {
            // The failure is logged and rethrown, so the new list stays assigned even though the
            // reset failed.
            Core.Log(e);
            throw;
          }
        }
      }
      get {
        return items;
      }
    }
    #endregion
    /// <summary>
    /// Columns is read on every draw, so changing it takes effect on the next frame.
    /// </summary>
    public void OnGUI() {
      Core.OnListGUIDirect(this, Columns);
    }
  } // class
} // namespace
