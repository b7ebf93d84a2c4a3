/*
 * Builds a sphere mesh of radius 100 as a grid of 129 columns by 71 rows of vertices. The latitude
 * rows run from the bottom pole to the top pole, and each pair of neighboring grid cells is then
 * joined into two triangles.
 */
using UnityEngine;
using System;
public static class GlobeMeshCreator
{
    public static Mesh BuildGlobe (float uScale, float vScale) {
      Vector3[] vertices = new Vector3[129*71];
      Vector2[] uv = new Vector2[129*71];
      int[] faces = new int[(129-1)*(71-1)*6];
      int faceCount = 0;

      for (int v=0; v<=70; v++) {
        float w;
        // Rows 0–3 and 67–70 step w by a quarter of the usual 1/64, which gives finer rows near
        // the poles. For example, v=2 gives w=2/256, v=4 gives 1/64, and v=70 gives exactly 1.
        if (v <= 3) {
          w = (((float)v)/4f)/64f;
        } else if (v >= 67) {
          w = (63f+(((float)(v-66))/4f))/64f;
        } else { 
          w = ((float)(v-3))/64f;
        }
        float vAngle = (float)((w - 0.5) * Math.PI);
        float vSin = (float)Math.Cos(vAngle);

        for (int u=0; u<=128; u++) {
          float backU = ((float)u)/128f;
          float uAngle = (float)((0.25+backU) * Math.PI * 2);

          int i = v*129+u;

          // The last column repeats column 0's position, so the texture seam has its own vertices,
          // with uv.x = uScale instead of 0.
          if (u == 128) {
            vertices[i] = vertices[v*129+ 0];
          } else {
            vertices[i].x = (float)(100*Math.Cos(uAngle)*vSin);
            vertices[i].y = (float)(100*Math.Sin(vAngle));
            vertices[i].z = (float)(100*Math.Sin(uAngle)*vSin);
          }

          if (v == 0 || v == 70) {
            //  if point is at poles
            uv[i].x = 0.5f;
          } else {
            uv[i].x = backU * uScale;
          }

          uv[i].y = (1-w) * vScale;
        }
      }

      faceCount = 0;
      for (int x=0; x<128; x++) {
        for (int y=0; y<70; y++) {
          faces[faceCount+0] = y*129 + x;
          faces[faceCount+1] = y*129 + x+1;
          faces[faceCount+2] = (y+1)*129 + x;

          faces[faceCount+3] = (y+1)*129 + x;
          faces[faceCount+4] = y*129 + x+1;
          faces[faceCount+5] = (y+1)*129 + x+1;

          faceCount += 3 * 2;
        }
      }

      Mesh mesh = new Mesh();
      mesh.vertices = vertices;
      mesh.uv = uv;
      mesh.triangles = faces;
      return mesh;
    }
}
