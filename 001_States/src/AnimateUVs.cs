/*
 * Scrolls a texture's or sprite's UVs over time by a fixed rate per second, for objects that have
 * a UITexture or UISprite. Awake caches whichever of the two components exist and can randomize
 * the start offset. Each Update adds scrollSpeed times the frame time to one running offset and
 * passes each axis through CapOrLoop. It then applies the offset in one of two ways: as the
 * UITexture's uvRect position, or added to every UV in the sprite's geometry. If the object has
 * both components, both paths run.
 */
using System;
using UnityEngine;

/// <summary>
/// This script will animate the UVs of the texture of an object.  You MUST use a separate instance of the object's
/// material with this script otherwise all objects using the shared material will have their UVs animated.  Please only
/// use this script with objects that are guaranteed to have a UITexture or UISprite component.
/// </summary>
public class AnimateUVs : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// The speed in which the texture is animated.  We are working on a UV level here so a value of (1, 1) would make
    /// the texture move over by one full UV unit per second.  
    /// </summary>
    public Vector2 scrollSpeed;

    /// <summary>
    /// If scrolling in a direction, set this bool to true to have the offset loop indefinitely in that direction.  Otherwise the
    /// texture will keep moving until it leaves the walls of the object, adn then sit there.
    /// </summary>
    public bool loop;

    /// <summary>
    /// Randomize the desired start position of the texture so two objects with the same material don't animate in sync.
    /// </summary>
    public bool randomizeStartPosition;

    /// <summary>
    /// Used to cache the owner's texture component in the Awake() method.
    /// </summary>
    UITexture myTexture = null;

    /// <summary>
    /// Used to cache the owner's sprite component if the owner is a sprite
    /// </summary>
    UISprite _sprite = null;

    /// <summary>
    /// Store the current offset to simplify the math needed to animate the UVs
    /// </summary>
    Vector2 currentOffset = new Vector2();

    #endregion
    #region UnityMethods
    /// <summary>
    /// Caches needed variables upon being loaded into the level.
    /// </summary>
    void Awake()
    {
        myTexture = GetComponent<UITexture>();
        _sprite = GetComponent<UISprite>();

        // We cannot continue unless we have a texture or sprite
        if (myTexture == null && _sprite == null)
        {
            // Removing only this component leaves the object in place, and Update never runs
            // without a target.
            Destroy(this);
            return;
        }

        // Only axes that actually scroll get a random start in [0, 1]; a still axis keeps offset
        // 0, so a purely horizontal scroll stays vertically aligned.
        if (randomizeStartPosition)
        {
            if (scrollSpeed.x != 0) { currentOffset.x = UnityEngine.Random.value; }
            if (scrollSpeed.y != 0) { currentOffset.y = UnityEngine.Random.value; }
        }
    }

    /// <summary>
    /// This method determines how much the texture should be offset by on the U and V axis and then offsets the UVs of the texture.
    /// It will also cap / loop the UVs if needed to make sure we don't surpass our textures UV boundries (unless desired to do so).
    /// </summary>
    void Update()
    {
        // Find out how much to offset this frame
        currentOffset += scrollSpeed * Time.deltaTime;

        // Make sure our offsets either loop or cap if needed
        currentOffset.x = CapOrLoop(currentOffset.x);
        // Example with loop on: offset 0.9 plus 0.2 this frame gives 1.1, which wraps to about
        // 0.1; with loop off it stays at 1.0.
        currentOffset.y = CapOrLoop(currentOffset.y);

        // Apply the offset to the texture
        if (myTexture != null)
        {
            Rect uvRect = myTexture.uvRect;

            // Set our rect's x and y to be offset by the desired amount
            uvRect.x = currentOffset.x;
            // Only the rect's position changes; its width and height keep the tiling set on the
            // texture.
            uvRect.y = currentOffset.y;

            // Apply these facts back to the texture
            myTexture.uvRect = uvRect;
        }

        if (_sprite != null)
        {
            _sprite.geometry.uvs = this.MoveUVs(_sprite);
        }
    }
    #endregion
    #region PrivateMethods
    /// <summary>
    /// Edits the list held by the sprite's geometry in place and returns that same list. The
    /// current total offset is added to each UV and every coordinate goes through CapOrLoop.
    /// Example: a UV of (0.5, 0) with offset (0.7, 0) gives 1.2, which becomes about 0.2 when
    /// looping or 1.0 when capped.
    /// </summary>
    private BetterList<Vector2> MoveUVs(UISprite sprite)
    {
        BetterList<Vector2> uvs = sprite.geometry.uvs;
        for (int i = 0; i < uvs.size; i++)
        {
            Vector2 uv = uvs[i];
            uv.x = this.CapOrLoop(uv.x + currentOffset.x);
            uv.y = this.CapOrLoop(uv.y + currentOffset.y);
            uvs[i] = uv;
        }

        return uvs;
    }

    /// <summary>
    /// A helper method that will check to see if we should loop or cap the bias based on the user's particular needs.
    /// </summary>
    /// <param name="f">An UV float value.</param>
    /// <returns></returns>
    private float CapOrLoop(float f)
    {
        // Only values at or above 1 are handled, and looping subtracts exactly one cycle. A single
        // frame's step is assumed to be below one UV unit, so one subtraction brings the value
        // back under 1.
        if (f >= 1.0f)
        {
            // We are above our max so either loop or cap
            if (loop)
            {
                // Go back a full uv cycle
                f--;
            }
            else
            {
                // Effectively cap our current offset
                f = 1.0f;
            }
        }

        return f;
    }
    #endregion
}
