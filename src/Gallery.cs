/*
 * Static state for a gallery screen that browses the images array. Start resets the leaving flag
 * and scroll offset, and Update is called each frame to fade galleryT in or out, turn cancel input
 * into leaving, move index on up or down, and return World.State to Playing once the fade out
 * drops below zero.
 */
using UnityEngine;

public class Gallery
{
    /// <summary>
    /// Start does not reset index, so reopening resumes at the last viewed image.
    /// </summary>
    public static int index = 0;
    public static float galleryT = 0f;
    public static bool leaving = false;
    public static float indexOffset = 0f;

    public struct Image
    {
        public int index;
        public string description;
    }

    /// <summary>
    /// Array order is the browsing order; index and description are stored as given for display.
    /// </summary>
    public static Image[] images = new Image[]
    {
        new Image
        {
            index = -1,
            description = "Gallery_About"
        },
        new Image
        {
            index = 5,
            description = "Gallery_Mockup"
        },
        new Image
        {
            index = 4,
            description = "Gallery_MultipleLayers"
        },
        new Image
        {
            index = 11,
            description = "Gallery_Ref"
        },
        new Image
        {
            index = 6,
            description = "Gallery_NotebookMath"
        },
        new Image
        {
            index = 3,
            description = "Gallery_Graph"
        },
        new Image
        {
            index = 8,
            description = "Gallery_Rotate"
        },
        new Image
        {
            index = 10,
            description = "Gallery_Stream"
        },
        new Image
        {
            index = 2,
            description = "Gallery_Clamp"
        },
        new Image
        {
            index = 1,
            description = "Gallery_Bug"
        },
        new Image
        {
            index = 9,
            description = "Gallery_Editor"
        },
        new Image
        {
            index = 0,
            description = "Gallery_Blocks"
        },
        new Image
        {
            index = 12,
            description = "Gallery_AreaPuzzles"
        }
        
    };

    /// <summary>
    /// galleryT is not reset here, so a fade in continues from its current value.
    /// </summary>
    public static void Start()
    {
        leaving = false;
        indexOffset = 0f;
    }

    public static void Update()
    {
        if (leaving)
        {
            // At 0.35 per second, fading out from 1 takes about 2.9 s before the state switches.
            galleryT -= Time.deltaTime * 0.35f;
            if (galleryT < 0f)
                World.State = World.WS.Playing;
            
        }
        else
        {
            galleryT += Time.deltaTime * 0.35f;
            if (galleryT > 1f)
                galleryT = 1f;
            
        }

        if (!leaving && 
            (Controls.undo || 
             Controls.escapePressed ||
             Controls.cancelPressed))
        {
            FMODSquare.PlayMenuSelect();
            leaving = true;
        }

        // Navigation opens once the fade in is half done, about 1.4 s from zero.
        if (!leaving && galleryT >= .5f)
        {
            if (Controls.upPressed && index > 0)
            {
                index--;
                // indexOffset moves opposite to index so the list can slide in from the previous
                // position.
                indexOffset++;

                FMODSquare.PlayMenuUp();
            }
            else if (Controls.downPressed && index < images.Length - 1)
            {
                index++;
                indexOffset--;

                FMODSquare.PlayMenuDown();
            }
        }

        // Eases the offset to 0 at a factor of deltaTime * 4, about 0.067 per frame at 60 fps.
        indexOffset = Mathf.Lerp(indexOffset, 0f, Time.deltaTime * 4f);
    }
}
