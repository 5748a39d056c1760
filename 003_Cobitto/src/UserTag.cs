/*
 * Holds a thumbnail texture together with a boolean flag.
 */
using UnityEngine;

internal class UserTag {
  public bool UseOriginalSize;
  public Texture2D Thumbnail;
}
