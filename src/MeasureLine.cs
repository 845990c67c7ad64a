/*
 * Draws a bar line that scrolls along the lane in step with the notes. Start flattens the quad's
 * depth and measures a third of the sushi sprite width. Update places the line with the same
 * time-to-x formula the notes use, shifted by that third, then maps the result from the main
 * camera's view into the lane camera's world.
 */
using UnityEngine;

namespace Evrotra.Sonanoka {
    public class MeasureLine : MonoBehaviour {
        private Mesh Mesh;
        private Vector2[] UV;
        private Game Game;

        private float Width;

        public double StartTime;

        private Camera Camera;
        private Camera MainCamera;

        private float SushiX;

        void Start()
        {
            Camera = GameObject.FindWithTag("Lane Camera").GetComponent<Camera>();
            MainCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
            Game = FindObjectOfType<Game>();
            Mesh = GetComponent<MeshFilter>().mesh;

            var vertices = Mesh.vertices;

            float d = 0.5f;

            // Vertices 1 and 3 go to +0.5 in z and vertices 0 and 2 to -0.5, spreading the quad
            // one unit along z.
            vertices[1].z = d;
            vertices[3].z = d;
            vertices[0].z = -d;
            vertices[2].z = -d;

            UV = Mesh.uv;

            Width = transform.localScale.x;
            Mesh.vertices = vertices;
            Mesh.uv = UV;
            Mesh.RecalculateBounds();
            
            GetComponent<MeshRenderer>().sortingLayerName = "character";
            var spriteRenderer = Game.Sushi.GetComponent<SpriteRenderer>();
            SushiX = spriteRenderer.size.x / 3f;
        }

        void Update() {
            if (!Game.IsRunning) {
                // Destroy takes effect after the frame, so the position update below still runs
                // once.
                Destroy(gameObject);
            }
            double time = Game.Time - StartTime - Game.Chart.StartSeconds;
            double x = Game.EdgeX - time * Game.LaneSpeed + SushiX;

            // The main-camera world x is projected to screen space and back through the lane
            // camera, so the line matches what the lane camera renders.
            var ax = Camera.ScreenToWorldPoint(MainCamera.WorldToScreenPoint(new Vector3((float)x, 0, 0))).x;

            transform.position = new Vector3(ax, transform.position.y, transform.position.z);
        }
    }
}
