/*
 * Greys out a garbage object while its map chunk is blocked and lets the player select it
 * otherwise. On wake it registers UpdateInformation with the ChunkManager for its avatar position
 * and keeps the chunk that comes back; DeleteAction removes that handler. Clicks do nothing
 * without a chunk, while the chunk is blocked, or during the main tutorial.
 */
using theGame;
using UnityEngine;
using UnityEngine.Events;

internal class Garbage : FarmSelectable
{
    Chunk _chunk;

    public bool canHighlight
    {
        get;
        set;
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        // Without a ChunkManager no chunk is kept, so the object is never tinted and clicks are
        // ignored.
        if (TheGame.GetComponent<ChunkManager>() != null) {
            var chunk = TheGame.GetComponent<ChunkManager>();
            _chunk = chunk.AddActionUpdateInformation(UpdateInformation, View.Avatar.Pos.X, View.Avatar.Pos.Y);
        }
    }

    public void DeleteAction() {
        if (_chunk != null) {
            _chunk.OnUpdateInformation -= UpdateInformation;
        }
    }

    void UpdateInformation()
    {
        if (_chunk == null)
            return;
        if (_chunk.IsBlockedChunk)
        {
            var list_sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
            foreach (var sprite in list_sprites) {
                // The grey tint is copied to the material's _TintColor as well as to the sprite
                // color.
                sprite.color = new Color32(150, 150, 150, 255);
                sprite.material.SetColor("_TintColor", sprite.color);
            }
        }
        else {
            var list_sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
            foreach (var sprite in list_sprites)
            {
                sprite.color = new Color32(255, 255, 255, 255);
                sprite.material.SetColor("_TintColor", sprite.color);
            }
        }
    }

    public override void OnClick()
    {
        if (_chunk != null) {
            // A blocked chunk ignores clicks whether it is hidden or not.
            if (_chunk.IsBlockedChunk && !_chunk.IsHideChunk)
                return;

            if (_chunk.IsBlockedChunk && _chunk.IsHideChunk)
                return;
        }

        if (_chunk == null)
            return;

        if (Tutorial.Instance != null && Tutorial.Instance.IsMainTutorial)
            return;

        View.HighLight(true);
        if (FarmContext.FarmVision != null)
            FarmContext.FarmVision.SetViewGarbage(this);
    }
}
