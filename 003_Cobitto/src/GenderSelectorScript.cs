/*
 * Shows a gender choice screen with male and female buttons over a background and, when
 * nameEditEnabled is set, a name field and OK button. Start builds the item list that OnGUI draws
 * each frame. A button press goes through SetGender, which either just records the choice or
 * commits it. Committing clears the list, stores the name in Core.FrenbeeName and sets the default
 * avatar for the gender, with MoveToTop as the callback that pushes the Top level.
 */
using Cyvanix.Cobitto;
using System.Collections.Generic;
using UnityEngine;

public class GenderSelectorScript : SceneScript {
    public Texture Background;

    public GUIStyle MaleButtonStyle;
    public GUIStyle MaleButtonFocusedStyle;
    public GUIStyle FemaleButtonStyle;
    public GUIStyle FemaleButtonFocusedStyle;
    public GUIStyle NameStyle;
    public GUIStyle OkButtonStyle;

    /// <summary>
    /// Layout rects in the coordinates set by Core.SetGUIMatrix; only the background and gender
    /// buttons pass through Scale.
    /// </summary>
    public Rect BackgroundRect = new Rect(410f, 240f, 1100f, 640f);
    public Rect MaleButtonRect = new Rect(370f, 422f, 400f, 380f);
    public Rect FemaleButtonRect = new Rect(1150f, 422f, 400f, 380f);
    public Rect NameRect = new Rect(810f, 833f, 576f, 96f);
    public Rect OkButtonRect = new Rect(1410f, 786f, 190f, 190f);

    /// <summary>
    /// Null until Start builds it, so OnGUI checks before drawing.
    /// </summary>
    ItemList list;
    string frenbeeName = string.Empty;
    Gender gender;
    /// <summary>
    /// Chooses between committing on a gender click and picking first, then confirming with OK.
    /// </summary>
    bool nameEditEnabled;

    public override void Initialize()
    {
        Core.WorldVisible = false;
        Core.WallpaperVisible = true;
    }

    /// <summary>
    /// Scales both corners, so position and size change together. With scale 0.5, MaleButtonRect
    /// becomes x 185, y 211, width 200, height 190.
    /// </summary>
    public Rect Scale(Rect value, float scale)
    {
        return Rect.MinMaxRect(value.xMin * scale, value.yMin * scale, value.xMax * scale, value.yMax * scale);
    }

    void OnGUI()
    {
        Core.SetGUIMatrix();

        // The back button is drawn only when Core.Gender is already Male or Female.
        if (Core.Gender == Gender.Male || Core.Gender == Gender.Female)
        {
            Core.OnBackGUI();
        }

        if (list != null)
        {
            list.OnGUI();
        }
    }

    void MoveToTop()
    {
        Core.PushLevel("Top");
    }

    void SetGender(Gender gender)
    {
        // In name-edit mode a click only records the gender; the OK button commits it.
        if (nameEditEnabled)
        {
            this.gender = gender;
        }
        else
        {
            // The list is emptied from the task queue, so no buttons remain once it runs and the
            // commit cannot repeat from this screen.
            Core.EnqueueTask(delegate
                {
                    list.Items = new List<ItemFolder>(0);
                });

            Core.FrenbeeName = frenbeeName;
            Core.SetAvatarToDefault(this, gender, MoveToTop);
        }
    }

    void Start()
    {
        // A scale of 1 makes Scale return the rects unchanged.
        float scale = 1f;
        list = new ItemList
        {
            Items = new List<ItemFolder>
            {
                new ItemFolder()
                {
                    GUI = delegate(ItemFolder item, bool selected)
                    {
                        GUI.DrawTexture(Scale(BackgroundRect, scale), Background);
                        return false;
                    }
                },
                new ItemFolder()
                {
                    Click = delegate
                    {
                        SetGender(Gender.Male);
                    },
                    GUI = delegate(ItemFolder item, bool selected)
                    {
                        // The button for the currently recorded gender uses its focused style.
                        bool genderMatched = (gender == Gender.Male);

                        // A nonzero result from Core.Button runs the Click delegate, and the item
                        // reports true; otherwise it reports false.
                        if (Core.Button(Scale(MaleButtonRect, scale), genderMatched ? MaleButtonFocusedStyle : MaleButtonStyle, selected, Buttons.O, KeyCode.Return) != 0)
                        {
                            item.PerformClick();
                            return true;
                        }

                        return false;
                    }
                },
                new ItemFolder()
                {
                    Click = delegate
                    {
                        SetGender(Gender.Female);
                    },
                    GUI = delegate(ItemFolder item, bool selected)
                    {
                        bool genderMatched = (gender == Gender.Female);

                        if (Core.Button(Scale(FemaleButtonRect, scale), genderMatched ? FemaleButtonFocusedStyle : FemaleButtonStyle, selected, Buttons.O, KeyCode.Return) != 0)
                        {
                            item.PerformClick();
                            return true;
                        }

                        return false;
                    }
                }
            }
        };

        // The name field and OK button are appended only in name-edit mode.
        if (nameEditEnabled)
        {
            list.Items.AddRange(new ItemFolder[]
                    {
                        new ItemFolder()
                        {
                            GUI = delegate(ItemFolder item, bool selected)
                            {
                                // The name is capped at FrenbeeNameMaximumLength and is drawn in
                                // the unscaled NameRect.
                                frenbeeName = Core.TextArea(NameRect, frenbeeName, ref selected, true, Core.FrenbeeNameMaximumLength, false, false, NameStyle);
                                return selected;
                            }
                        },
                        new ItemFolder()
                        {
                            Click = delegate
                            {
                                // Performs the same commit as SetGender's non-edit branch, using
                                // the recorded gender and typed name.
                                Core.EnqueueTask(delegate
                                    {
                                        list.Items = new List<ItemFolder>(0);
                                    });

                                Core.FrenbeeName = frenbeeName;
                                Core.SetAvatarToDefault(this, gender, MoveToTop);
                            },
                            GUI = delegate(ItemFolder item, bool selected)
                            {
                                // The OK button is neither drawn nor clickable until a gender
                                // other than None has been chosen.
                                if (gender != Gender.None && Core.Button(OkButtonRect, OkButtonStyle, selected, Buttons.O, KeyCode.Return) != 0)
                                {
                                    item.PerformClick();
                                    return true;
                                }

                                return false;
                            }
                        }
                    }
            );
        }
    }
}
