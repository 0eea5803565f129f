/*
 * Draws an audio spectrum as a height field. Start builds a flat grid mesh. Each fixed step,
 * drawSpectrum reads the spectrum of the AudioSource on the same object, writes log-scaled heights
 * into row 64, and lets them spread outward row by row while decaying. The vertices and energies
 * arrays persist between steps and are pushed to the mesh every step.
 */
using UnityEngine;

public class WaveMesh : MonoBehaviour {
    public int                  FFT_SIZE = 128;

    public int                  GRID_SIZE_X = 128;
    public int                  GRID_SIZE_Y = 128;

    public AudioSource          audioSrc;

    public float[]              freqBins;


    public float                binWidth = 1.0f;
    public float                binSepWidth = 0.1f;
    public float                maxHeight = 6.0f;


    private Mesh                mesh;
    private Vector3[]           vertices;
    private int[]               indices;

    private Vector2[]           uvs;

    private Vector3[]           normals;

    private float[]             energies;


    private float               lastTime;
    private float               refreshInterval = 0.5f;
    // Use this for initialization
    void Start () {
        audioSrc = GetComponent<AudioSource>();
        freqBins = new float[FFT_SIZE];
        mesh = new Mesh();
        // The vertex index is i * GRID_SIZE_X + j, with i along z and j along x; 128 x 128 gives
        // 16384 vertices, within the 65535 limit of Unity's default 16-bit index buffer.
        vertices = new Vector3[GRID_SIZE_X * GRID_SIZE_Y];
        for (int i = 0; i < GRID_SIZE_X; i++){
            for (int j = 0; j < GRID_SIZE_Y; j++){
                vertices[i * GRID_SIZE_X + j] = new Vector3(binWidth * j, 0.0f, binWidth * i);
            }
        }
        // Two triangles per grid cell; for example, at i = 0, j = 0 they are (0, 128, 1) and (1,
        // 128, 129).
        indices = new int[6 * (GRID_SIZE_X - 1) * (GRID_SIZE_Y - 1)];
        for (int i = 0; i < GRID_SIZE_X - 1; i++){
            for (int j = 0; j < GRID_SIZE_Y - 1; j++){
                int idCount = i * (GRID_SIZE_X - 1) + j;
                indices[6 * idCount + 0] = i * GRID_SIZE_X + j;
                indices[6 * idCount + 1] = (i + 1) * GRID_SIZE_X + j;
                indices[6 * idCount + 2] = i * GRID_SIZE_X + j + 1;

                indices[6 * idCount + 3] = i * GRID_SIZE_X + j + 1;
                indices[6 * idCount + 4] = (i + 1) * GRID_SIZE_X + j;
                indices[6 * idCount + 5] = (i + 1) * GRID_SIZE_X + j + 1;
            }
        }
        uvs = new Vector2[GRID_SIZE_X * GRID_SIZE_Y];
        for (int i = 0; i < FFT_SIZE; i++){
            uvs[i * 4 + 0] = new Vector2(0, 0);
            uvs[i * 4 + 1] = new Vector2(0, 0);
            uvs[i * 4 + 2] = new Vector2(0, 0);
            uvs[i * 4 + 3] = new Vector2(0, 0);
        }
        normals = new Vector3[GRID_SIZE_X * GRID_SIZE_Y];
        for (int i = 0; i < GRID_SIZE_X; i++){
            for (int j = 0; j < GRID_SIZE_Y; j++){
                normals[i * GRID_SIZE_X + j] = new Vector3(0.0f, 1.0f, 0.0f);
            }
        }
        mesh.vertices = vertices;
        mesh.triangles = indices;
        mesh.uv = uvs;
        mesh.normals = normals;

        energies = new float[GRID_SIZE_X * GRID_SIZE_Y];
        for (int i = 0; i < energies.GetLength(0); i++){
            energies[i] = 0.0f;
        }

        GetComponent<MeshFilter>().mesh = mesh;
    }

    void drawSpectrum(){
        audioSrc.GetSpectrumData(freqBins, 0, FFTWindow.Blackman);
        for (int i = 1; i < FFT_SIZE; i++){
            // Height is log2 of the bin magnitude plus 15, clamped at zero, so a bin of 2^-10
            // gives 5 and anything at or below 2^-15 stays flat; bin 0 is skipped.
            float heightVert = Mathf.Log(freqBins[i], 2) + 15.0f;
            vertices[64 * GRID_SIZE_X + i].y = Mathf.Max(0.0f, heightVert);
        }
        for (int i = 1; i < GRID_SIZE_X - 1; i++){
            for (int j = 1; j < GRID_SIZE_Y - 1; j++){
                // Each interior vertex takes 0.95 of the higher of its neighbours one row up and
                // one row down, read from the previous heights. The fresh spectrum row therefore
                // reaches the mesh through rows 63 and 65 and moves one row further out each step,
                // while border rows and columns stay at zero.
                energies[i * GRID_SIZE_X + j] = Mathf.Max(vertices[(i-1) * GRID_SIZE_X + j].y, vertices[(i+1) * GRID_SIZE_X + j].y) * 0.95f;
                energies[i * GRID_SIZE_X + j] = Mathf.Max(-100000.0f, energies[i * GRID_SIZE_X + j]);
            }
        }
        for (int i = 0; i < vertices.GetLength(0); i++){
            vertices[i].y = energies[i];
        }
        mesh.vertices = vertices;
        mesh.RecalculateNormals();
    }
	
	// Update is called once per frame
	void Update () {
    }

    void FixedUpdate(){
        drawSpectrum();
    }
}
