/*
 * Scrolls the lane's belt texture. Start widens the quad by the texture's aspect ratio and by 30,
 * and scales its UVs by 30 so the texture repeats along it. Update then shifts the UVs each frame
 * by the lane offset so the pattern moves at note speed.
 */
using UnityEngine;

namespace Evrotra.Sonanoka {
    public class SushiLane : MonoBehaviour {
        private Mesh Mesh;
        private Vector2[] UV;
        private Game Game;

        private float Width;

        void Start()
        {
            Game = FindObjectOfType<Game>();
            Mesh = GetComponent<MeshFilter>().mesh;

            var vertices = Mesh.vertices;

            float d = 0.5f;

            vertices[1].z = d;
            vertices[3].z = d;

            UV = Mesh.uv;

            var renderer = GetComponent<Renderer>();
            var texture = renderer.material.mainTexture;
            Width = texture.width;

            var ratio = (float)texture.width / texture.height;

            for(int i = 0; i < vertices.Length; i++)
            {
                vertices[i].x *= ratio;
                vertices[i].x *= 30;
                UV[i].x *= 30;
            }
            Width = transform.localScale.x;
            Mesh.vertices = vertices;
            Mesh.uv = UV;
            Mesh.RecalculateBounds();

            GetComponent<MeshRenderer>().sortingLayerName = "character";
            GetComponent<MeshRenderer>().sortingOrder = -1000;
        }

        void Update () {
            if (!Game.IsRunning) return;

            double time = Game.TimeEx;

            // Uses the same position formula as the notes, but driven by Game.TimeEx.
            float x = (float)(Game.EdgeX - time * Game.LaneSpeed);

            float offset = x / Width;

            var uvs = Mesh.uv;
            // For example, x = -2 with Width 4 gives offset -0.5, so the UVs run from 0.5 to 30.5.
            offset %= Width;
            uvs[0].x = -offset;
            uvs[1].x = -offset + 30;
            uvs[2].x = -offset + 30;
            uvs[3].x = -offset;
            Mesh.uv = uvs;
            Mesh.RecalculateBounds();
        }
    }
}
