/*
 * Builds a visible frame around a chunk from its cells. Create sorts the cells by grid index and
 * passes them to ValidationChunkGrid. That method reads each cell's eight CheckChilds flags, picks
 * corner positions and an EBorder kind for each, and stores the pairs, without duplicates, in
 * _dotChunkcBorders. Depending on ChunkManager.isGenerateMeshForBorder, the pairs then become
 * either one combined quad mesh on this object (CreateBorderMeshFromSpritesV2) or one spawned
 * ChunkFragmentBorder per pair (CreateBorder), which _elementBorders tracks for Clear. The mesh
 * builders push each quad toward a centroid taken from the bounds of a MeshFilter found from the
 * parent, and SetMeshColor tints whatever material the resulting renderer holds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace theGame
{
    /// <summary>
    /// Component that owns one chunk's border. It holds the computed border points, the fragment
    /// objects spawned for them, and the mesh it may build on its own GameObject.
    /// </summary>
    public class ChunkBorder : MonoBehaviour
    {
        /// <summary>
        /// Template copied by CreateFragmentBorder for each border point when the sprite-object
        /// path is used. Each copy is parented to this transform.
        /// </summary>
        [SerializeField] private ChunkFragmentBorder _chunkFragmentBorder;
        /// <summary>
        /// CreateFragmentBorder reads indices 0 to 3 of this array, and getBorderSprite reads index
        /// 2, so at least four sprites must be assigned.
        /// </summary>
        [SerializeField] private Sprite[] _borderSprites;
        /// <summary>
        /// Fragment objects spawned by CreateBorder. Clear destroys exactly these objects and
        /// empties the list.
        /// </summary>
        private List<GameObject> _elementBorders = new List<GameObject>();
        /// <summary>
        /// Border points paired with the kind of piece drawn there. ValidationChunkGrid rebuilds
        /// this list on every Create, and AddNewPoint keeps at most one entry within 0.1 units of
        /// any position.
        /// </summary>
        private List<KeyValuePair<Vector3, EBorder>> _dotChunkcBorders = new List<KeyValuePair<Vector3, EBorder>>();

        /// <summary>
        /// Sorted copy of the cells, assigned by ValidationChunkLine.
        /// </summary>
        private List<ChunkCellInformation> cellls = new List<ChunkCellInformation>();
        /// <summary>
        /// Shared centre point. Each mesh builder overwrites it from mesh bounds for every point,
        /// while ValidationChunkLine adds its averaged points to whatever value it already holds.
        /// </summary>
        Vector3 cunkCentroid;
        /// <summary>
        /// Material template for the border meshes. Each builder assigns the renderer a copy, never
        /// the asset itself, and CreateBorderMeshFromSpritesV2 also reads its main texture width.
        /// </summary>
        public Material chunkFrameMaterial;
        public Material chunkAngleMaterial;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Destroys only the fragment objects recorded by CreateBorder. Any mesh already assigned
        /// to this object's MeshFilter stays in place until a mesh builder replaces it.
        /// </summary>
        public void Clear()
        {
            foreach (var item in _elementBorders)
            {
                Destroy(item);
            }
            _elementBorders.Clear();
        }

        /// <summary>
        /// Rebuilds the border for a new set of cells. Old fragments are cleared first, the border
        /// points are recomputed, and then exactly one of the two drawing paths runs.
        /// </summary>
        public void Create(List<ChunkCellInformation> cellInformations)
        {
            Clear();
            // Sorting by x, then y, fixes the order in which cells are visited. Because
            // AddNewPoint keeps the first kind registered at a shared corner, this order decides
            // which kind wins there, whatever order the caller supplied.
            var localCell = cellInformations.OrderBy(t => t.CellIndexPosition.x).ThenBy(c => c.CellIndexPosition.y).ToList();
            // Must run before either drawing path, because both read the _dotChunkcBorders list it
            // fills.
            ValidationChunkGrid(localCell);
            // A static flag chooses the path: true builds one mesh on this object, false spawns a
            // sprite object per border point.
            if (ChunkManager.isGenerateMeshForBorder)
            {

                CreateBorderMeshFromSpritesV2(_dotChunkcBorders);
            }
            else
            {

                CreateBorder();
            }
        }

        /// <summary>
        /// Returns the unit normal of the plane through three points, from the cross product of the
        /// two edges leaving startingPoint. Swapping the order of the points flips its sign, and
        /// three collinear points give a zero vector.
        /// </summary>
        Vector3 CalculateNormal(Vector3 startingPoint, Vector3 endingPoint, Vector3 point3)
        {
            Vector3 v1 = endingPoint - startingPoint;
            Vector3 v2 = point3 - startingPoint;
            return Vector3.Cross(v1, v2).normalized;
        }

        /// <summary>
        /// Supplies the texture whose pixel width and height size each quad in
        /// CreateBorderMeshFromSpritesV2.
        /// </summary>
        Texture2D getBorderSprite(EBorder val)
        {
            return _borderSprites[2].texture;
        }

        /// <summary>
        /// Turns a polyline into a flat strip mesh. Each pair of consecutive points becomes a run
        /// of quads 0.4 long and 0.2 wide, laid on one side of the segment at height 0.2. A list of
        /// fewer than two points adds no quads.
        /// </summary>
        void CreateBorderMesh(List<Vector3> _points)
        {
            if (_points.Count > 0)
            {
                // Reuses the MeshFilter and MeshRenderer if they already exist, so repeated calls
                // replace the mesh instead of stacking components.
                MeshFilter mf = gameObject.GetComponent<MeshFilter>();
                if (mf == null)
                {
                    mf = gameObject.AddComponent<MeshFilter>();
                }
                MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
                if (mr == null)
                {
                    mr = gameObject.AddComponent<MeshRenderer>();
                }
                Mesh mesh = new Mesh();
                List<Vector3> vertices = new List<Vector3>();
                List<Vector2> uv = new List<Vector2>();
                List<Vector3> normals = new List<Vector3>();
                List<int> triangles = new List<int>();

                int numQuads = 0;
                // length is the piece size along a segment, height is both the strip's y level and
                // its width, and shift pushes the inner edge across the segment (zero keeps it on
                // the line).
                float length = 0.4f;
                float height = 0.2f;
                float shift = 0.0f;
                for (int i = 0; i < _points.Count - 1; i++)
                {
                    // The centroid is read from the bounds centre of the first MeshFilter that
                    // GetComponentInChildren finds on the parent or below it.
                    cunkCentroid = transform.parent.GetComponentInChildren<MeshFilter>().mesh.bounds.center;

                    var localDownLeft = _points[i];
                    var localUpLeft = _points[i + 1];
                    // Setting every y to zero makes direction and distance horizontal, so a
                    // segment's slope does not change how many pieces it gets.
                    cunkCentroid.y = 0;
                    localDownLeft.y = 0;
                    localUpLeft.y = 0;
                    var direction = localUpLeft - localDownLeft;

                    float distance = Vector3.Distance(localDownLeft, localUpLeft);

                    // The piece count is the horizontal length divided by 0.4, truncated, with a
                    // minimum of one. From (0,1,0) to (3,5,4), the XZ distance is 5, which gives
                    // 12 pieces.
                    int numPointPerLine = Mathf.Max(1, (int)(distance / length));
                    Debug.Log("Num points per line :" + numPointPerLine);
                    for (int j = 0; j < numPointPerLine; j++)
                    {
                        var normalFirst = cunkCentroid - (localDownLeft + (direction.normalized) * j);
                        var normalSecond = cunkCentroid - (localDownLeft + (direction.normalized) * (j + 1));

                        normalSecond.Normalize();
                        normalFirst.Normalize();



                        normalSecond = -normalSecond.normalized;
                        normalFirst = -normalFirst.normalized;


                        // Pieces step 0.4 along the segment from its start, regardless of its true
                        // length. For the 5-unit segment, 12 pieces cover 4.8 units, and a segment
                        // shorter than 0.4 still gets one full 0.4 piece.
                        var deltaPositionFirst = (direction.normalized) * (j * length);
                        var deltaPositionSecond = (direction.normalized) * ((j + 1) * length);


                        Vector3 downLeftPosition = localDownLeft + deltaPositionFirst;
                        // Raises the start of the piece to the strip level of 0.2.
                        downLeftPosition.y = Vector3.up.y * height;

                        // The end of the piece also lands at y 0.2, since localDownLeft was
                        // flattened to y 0.
                        Vector3 upLeftPosition = localDownLeft + deltaPositionSecond + Vector3.up * height;
                        downLeftPosition.y = Vector3.up.y * height;
                        Vector3 NormalVectorDirController = upLeftPosition - downLeftPosition;
                        NormalVectorDirController.Normalize();

                        // Crossing the piece direction with world up gives a horizontal
                        // perpendicular. For direction +x, Cross((1,0,0),(0,1,0)) is (0,0,1), so
                        // the strip extends toward -z.
                        Vector3 normalResult = Vector3.Cross(NormalVectorDirController.normalized, Vector3.up);
                        normalResult.y = 0;
                        Vector3 finalNomral = normalResult.normalized;

                        // The outer vertices sit 0.2 from the segment along the negative
                        // perpendicular. With shift at zero, the inner vertices lie on the segment
                        // itself, giving a strip 0.2 wide on one side only.
                        Vector3 normalDownLeftPosition = downLeftPosition - finalNomral * height;
                        Vector3 normalUpLeftPosition = downLeftPosition + finalNomral * shift;

                        Vector3 normalDownRightPosition = upLeftPosition - finalNomral * height;
                        Vector3 normalUpRightPosition = upLeftPosition + finalNomral * shift;


                        // Vertex order within a quad is outer start, inner start, outer end, inner
                        // end, and the index pattern below depends on this order.
                        vertices.Add(normalDownLeftPosition);
                        vertices.Add(normalUpLeftPosition);
                        vertices.Add(normalDownRightPosition);
                        vertices.Add(normalUpRightPosition);

                        Vector3 D0 = new Vector2(0, 0);
                        Vector3 D1 = new Vector2(1, 0);
                        Vector3 E0 = new Vector2(0, 1);
                        Vector3 E1 = new Vector2(1, 1);

                        uv.Add(D0);
                        uv.Add(D1);
                        uv.Add(E0);
                        uv.Add(E1);

                        normals.Add(Vector3.up);
                        normals.Add(Vector3.up);
                        normals.Add(Vector3.up);
                        normals.Add(Vector3.up);


                        // Quad n uses vertices 4n to 4n+3 and forms the triangles (4n, 4n+2, 4n+1)
                        // and (4n+2, 4n+3, 4n+1). For n = 2 these are 8,10,9 and 10,11,9.
                        int C0 = (numQuads * 4);
                        int C1 = (numQuads * 4) + 2;
                        int D2 = (numQuads * 4) + 1;

                        int E2 = (numQuads * 4) + 2;
                        int F = (numQuads * 4) + 3;
                        int F2 = (numQuads * 4) + 1;


                        triangles.Add(C0);
                        triangles.Add(C1);
                        triangles.Add(D2);
                        triangles.Add(E2);
                        triangles.Add(F);
                        triangles.Add(F2);

                        numQuads++;
                    }
                }

                vertices.Reverse();
                triangles.Reverse();
                normals.Reverse();
                uv.Reverse();
                mesh.vertices = vertices.ToArray();
                mesh.triangles = triangles.ToArray();
                mesh.normals = normals.ToArray();
                mesh.uv = uv.ToArray();
                mesh.RecalculateBounds();
                // RecalculateNormals replaces the up normals assigned above with normals derived
                // from each triangle's winding.
                mesh.RecalculateNormals();
                if (chunkFrameMaterial)
                {
                    // Instantiate gives this renderer its own material copy, so later colour
                    // changes from SetMeshColor do not touch the shared asset.
                    mr.material = Instantiate(chunkFrameMaterial);
                    mr.material.enableInstancing = true;
                }

                mf.mesh = mesh;
            }

            // Removes every child of this object, including fragments spawned by CreateBorder, so
            // only the mesh remains. Destroy takes effect at the end of the frame, so childCount
            // and GetChild stay stable while the loop runs.
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                Destroy(child);
            }
        }

        /// <summary>
        /// Builds one flat mesh from the border points, placing one quad per line point and two
        /// quads per corner point, each sized from fixed constants rather than from a texture.
        /// </summary>
        void CreateBorderMeshFromSprites(List<KeyValuePair<Vector3, EBorder>> _points)
        {

            float width = 1.2f;
            // With width 1.2, height is 0.78.
            float height = width * 0.65f;

            if (_points.Count > 0)
            {
                MeshFilter mf = gameObject.GetComponent<MeshFilter>();
                if (mf == null)
                {
                    mf = gameObject.AddComponent<MeshFilter>();
                }
                MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
                if (mr == null)
                {
                    mr = gameObject.AddComponent<MeshRenderer>();
                }
                Mesh mesh = new Mesh();
                List<Vector3> vertices = new List<Vector3>();
                List<Vector2> uv = new List<Vector2>();
                List<Vector3> normals = new List<Vector3>();
                List<int> triangles = new List<int>();

                int numQuads = 0;

                for (int i = 0; i < _points.Count; i++)
                {


                    var otherItem = _points[i];
                    // Takes the centroid from the first MeshFilter found from the parent. Each
                    // point is nudged toward this centroid so that the pieces sit inside the chunk
                    // outline.
                    var localcunkCentroid = cunkCentroid = transform.parent.GetComponentInChildren<MeshFilter>().mesh.bounds.center;
                    EBorder border = otherItem.Value;
                    Vector3 pos = otherItem.Key;
                    Vector3 posForFirstAngle = pos;
                    Vector3 forwardVector = new Vector3(1, 0, 0);
                    Vector3 rigthVector = new Vector3(0, 0, 1);
                    Vector3 D0 = new Vector2(0, 0);
                    Vector3 D1 = new Vector2(1, 0);
                    Vector3 E0 = new Vector2(0, 1);
                    Vector3 E1 = new Vector2(1, 1);



                    // These give 0.15 along x and 0.0975 along z, the unit steps used for every
                    // vertex offset below. Both offset multipliers are 2.
                    float scaleSideX = (width / 8f);
                    float scaleSideY = (height / 8f);
                    float offset_1 = 2f;
                    float offset_2 = 2f;
                    Vector3 dirToCentroid = localcunkCentroid - pos;
                    dirToCentroid.Normalize();


                    Vector3 val = dirToCentroid.normalized;
                    // Moves the point half a step toward the centroid and raises it by 0.1, above
                    // the ground. For a centroid straight along +x, the offset is (0.075, 0.1, 0).
                    Vector3 locVal = new Vector3(val.x * scaleSideX / 2, 0.1f, val.z * scaleSideY / 2);
                    pos += locVal;
                    // Every EBorder kind that ValidationChunkGrid produces has a case here. Each
                    // case appends four vertices, four UVs and four normals per quad, so the lists
                    // stay the same length.
                    switch (border)
                    {
                        // The corner becomes two quads that share the first and fourth points and
                        // fan out to either side of them along z.
                        case EBorder.LeftDownCorner:




                            Vector3 leftDownConrnerFirst = pos + rigthVector * (scaleSideY) / 2 - forwardVector * scaleSideX;
                            Vector3 leftDownConrnerSecond = leftDownConrnerFirst + rigthVector * (scaleSideY) * offset_2 + forwardVector * scaleSideX * offset_1;
                            Vector3 leftDownConrnerThird = leftDownConrnerFirst - rigthVector * (scaleSideY) * offset_2 + forwardVector * scaleSideX * offset_1;
                            Vector3 leftDownConrnerFourth = leftDownConrnerFirst + forwardVector * scaleSideX * 2;


                            Vector3 leftUpCornerSecond = leftDownConrnerSecond - rigthVector * (scaleSideY) + forwardVector * scaleSideX;
                            Vector3 leftUpCornerThird = leftDownConrnerThird + rigthVector * (scaleSideY) + forwardVector * scaleSideX;

                            vertices.Add(leftDownConrnerFirst);
                            vertices.Add(leftDownConrnerSecond);
                            vertices.Add(leftDownConrnerFourth);
                            vertices.Add(leftUpCornerSecond);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            // Same index pattern as in CreateBorderMesh: quad n uses 4n to 4n+3.
                            // Because of this, numQuads must be incremented after each quad.
                            int C0 = (numQuads * 4);
                            int C1 = (numQuads * 4) + 2;
                            int D2 = (numQuads * 4) + 1;

                            int E2 = (numQuads * 4) + 2;
                            int F = (numQuads * 4) + 3;
                            int F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;



                            // The second quad of the corner mirrors the first across the
                            // first-to-fourth edge, using the third point instead of the second.
                            vertices.Add(leftDownConrnerFirst);
                            vertices.Add(leftDownConrnerFourth);
                            vertices.Add(leftDownConrnerThird);
                            vertices.Add(leftUpCornerThird);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;

                            break;
                        // Same two-quad construction as the case above, but built downward in z
                        // from a start point placed one and a half z-steps up.
                        case EBorder.LeftUpCorner:




                            Vector3 leftUpConrnerFirst = pos + rigthVector * (scaleSideY) + rigthVector * (scaleSideY) / 2;
                            Vector3 leftUpRConrnerSecond = leftUpConrnerFirst - forwardVector * scaleSideX * offset_2 - rigthVector * (scaleSideY) * offset_1;
                            Vector3 leftUpConrnerThird = leftUpConrnerFirst + forwardVector * scaleSideX * offset_2 - rigthVector * (scaleSideY) * offset_1;
                            Vector3 leftUpConrnerFourth = leftUpConrnerFirst - rigthVector * (scaleSideY) * 2;


                            Vector3 leftUpConrnerSecondVertex = leftUpConrnerFourth - forwardVector * scaleSideX * offset_2 - rigthVector * (scaleSideY) * offset_1 +
                                (rigthVector * (scaleSideY) / 2 + forwardVector * scaleSideX);

                            Vector3 leftUpConrnerThirdVertex = leftUpConrnerFourth + forwardVector * scaleSideX * offset_2 - rigthVector * (scaleSideY) * offset_1 +
                                (rigthVector * (scaleSideY) / 2 - forwardVector * scaleSideX);


                            vertices.Add(leftUpRConrnerSecond);
                            vertices.Add(leftUpConrnerSecondVertex);
                            vertices.Add(leftUpConrnerFirst);
                            vertices.Add(leftUpConrnerFourth);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;

                            vertices.Add(leftUpConrnerThird);
                            vertices.Add(leftUpConrnerThirdVertex);
                            vertices.Add(leftUpConrnerFirst);
                            vertices.Add(leftUpConrnerFourth);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;


                            break;
                        // Built from the pushed point itself. Points P and O lie one z-step up and
                        // two x-steps to either side, and the shared edge runs from the pushed
                        // point to N, two z-steps up.
                        case EBorder.RightDownCorner:




                            Vector3 pointFirst = pos;
                            Vector3 pointP = pointFirst + rigthVector * scaleSideY + forwardVector * scaleSideX * offset_1;
                            Vector3 pointO = pointFirst + rigthVector * scaleSideY - forwardVector * scaleSideX * offset_1;
                            Vector3 pointN = pointFirst + rigthVector * scaleSideY * offset_2;


                            Vector3 pMinusDir = pointP + rigthVector * scaleSideY - forwardVector * scaleSideX * offset_1;
                            Vector3 pOMinussDire = pointO + rigthVector * scaleSideY + forwardVector * scaleSideX * offset_1;


                            vertices.Add(pointP);
                            vertices.Add(pMinusDir);
                            vertices.Add(pointFirst);
                            vertices.Add(pointN);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;

                            vertices.Add(pointO);
                            vertices.Add(pOMinussDire);
                            vertices.Add(pointFirst);
                            vertices.Add(pointN);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;


                            break;
                        // Starts half a z-step down and one x-step forward, and builds both quads
                        // back along -x.
                        case EBorder.RightUpCorner:




                            Vector3 rightUpConrnerFirst = pos - rigthVector * (scaleSideY) / 2 +
                                (forwardVector * scaleSideX);
                            Vector3 rightUpConrnerSecond = rightUpConrnerFirst +
                                rigthVector * scaleSideY * offset_2 - forwardVector * scaleSideX * offset_1;

                            Vector3 rightUpConrnerthird = rightUpConrnerFirst -
                                rigthVector * scaleSideY * offset_2 - forwardVector * scaleSideX * offset_1;

                            Vector3 rightUpConrnerFourth = rightUpConrnerFirst - forwardVector * (scaleSideX) * 2;


                            Vector3 rightUoConrnerSecondVertex = rightUpConrnerSecond - rigthVector * (scaleSideY) -
                                forwardVector * scaleSideX;

                            Vector3 rightUpConrnerthiurdVertex = rightUpConrnerthird + rigthVector * (scaleSideY) -
                                forwardVector * scaleSideX;


                            vertices.Add(rightUpConrnerSecond);
                            vertices.Add(rightUoConrnerSecondVertex);
                            vertices.Add(rightUpConrnerFirst);
                            vertices.Add(rightUpConrnerFourth);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;

                            vertices.Add(rightUpConrnerthird);
                            vertices.Add(rightUpConrnerthiurdVertex);
                            vertices.Add(rightUpConrnerFirst);
                            vertices.Add(rightUpConrnerFourth);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;


                            break;
                        // A straight piece needs one quad. The point is first shifted half a step
                        // in both x and z, and the quad then spans diagonally from two steps in
                        // +z/-x to two steps in -z/+x.
                        case EBorder.UpDownLine:


                            Vector3 crossCenter = rigthVector * scaleSideY / 2 + forwardVector * scaleSideX / 2;
                            pos += crossCenter;
                            Vector3 downCenter = pos + rigthVector * scaleSideY * offset_2 - forwardVector * scaleSideX * offset_1;
                            Vector3 downCenter_2 = downCenter - forwardVector * scaleSideX - rigthVector * scaleSideY;
                            Vector3 upCenter = pos - rigthVector * scaleSideY * offset_2 + forwardVector * scaleSideX * offset_1;
                            Vector3 upCenter_2 = upCenter - forwardVector * scaleSideX - rigthVector * scaleSideY;


                            vertices.Add(downCenter);
                            vertices.Add(upCenter);
                            vertices.Add(downCenter_2);
                            vertices.Add(upCenter_2);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;

                            break;
                        // Like UpDownLine, but the point is shifted one z-step in +z and one
                        // x-step in -x, and the quad spans the other diagonal.
                        case EBorder.LeftRightLine:


                            Vector3 crossCenterSecond = rigthVector * scaleSideY - forwardVector * scaleSideX;
                            pos += crossCenterSecond;
                            Vector3 rightCenter = pos + rigthVector * scaleSideY * offset_2 + forwardVector * scaleSideX * offset_1;
                            Vector3 rightCenter_2 = rightCenter + forwardVector * scaleSideX - rigthVector * scaleSideY;
                            Vector3 leftCenter = pos - rigthVector * scaleSideY * offset_2 - forwardVector * scaleSideX * offset_1;
                            Vector3 leftCenter_2 = leftCenter + forwardVector * scaleSideX - rigthVector * scaleSideY;


                            vertices.Add(rightCenter);
                            vertices.Add(rightCenter_2);
                            vertices.Add(leftCenter);
                            vertices.Add(leftCenter_2);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);


                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);
                            normals.Add(Vector3.up);


                            C0 = (numQuads * 4);
                            C1 = (numQuads * 4) + 2;
                            D2 = (numQuads * 4) + 1;

                            E2 = (numQuads * 4) + 2;
                            F = (numQuads * 4) + 3;
                            F2 = (numQuads * 4) + 1;


                            triangles.Add(C0);
                            triangles.Add(C1);
                            triangles.Add(D2);
                            triangles.Add(E2);
                            triangles.Add(F);
                            triangles.Add(F2);

                            numQuads++;

                            break;
                    }
                }

                // Reversing the index list keeps each triangle's three vertices but reverses their
                // order, which flips every face to point the other way. The vertex list is not
                // reversed here.
                triangles.Reverse();
                normals.Reverse();
                uv.Reverse();
                mesh.vertices = vertices.ToArray();
                mesh.triangles = triangles.ToArray();
                mesh.normals = normals.ToArray();
                mesh.uv = uv.ToArray();
                mesh.RecalculateBounds();
                mesh.RecalculateNormals();
                if (chunkFrameMaterial)
                {
                    mr.material = Instantiate(chunkFrameMaterial);
                    mr.material.enableInstancing = true;
                }

                mf.mesh = mesh;
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                Destroy(child);
            }
        }

        /// <summary>
        /// Builds the border mesh used by Create. One axis-aligned quad is centred on each border
        /// point, sized from the border texture's pixel dimensions, and the EBorder kind chooses
        /// only which part of the texture the quad shows and how it is oriented.
        /// </summary>
        void CreateBorderMeshFromSpritesV2(List<KeyValuePair<Vector3, EBorder>> _points)
        {

            if (_points.Count > 0)
            {
                List<Vector3> vertices = new List<Vector3>();
                List<Vector2> uv = new List<Vector2>();
                List<Vector3> normals = new List<Vector3>();
                List<int> triangles = new List<int>();

                int numQuads = 0;




                // newWidth is half the texture width, so shittScale is always 0.5 for a texture of
                // nonzero width, and the UV steps below are multiples of 0.5.
                float area = 2;

                float textWidth = chunkFrameMaterial.mainTexture.width;
                float newWidth = textWidth / area;
                float shittScale = newWidth / textWidth;

                float scaledX = shittScale * 1;
                float scaledY = shittScale * 2;

                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null)
                {
                    mf = gameObject.AddComponent<MeshFilter>();
                }
              MeshRenderer  mr = gameObject.GetComponent<MeshRenderer>();
                if (mr == null)
                {
                    mr = gameObject.AddComponent<MeshRenderer>();
                }
                Mesh mesh = new Mesh();
                for (int i = 0; i < _points.Count; i++)
                {
                    var otherItem = _points[i];
                    // The centroid comes from the first MeshFilter found from the parent, as in
                    // the other builders.
                    var localcunkCentroid = cunkCentroid = transform.parent.GetComponentInChildren<MeshFilter>().mesh.bounds.center;
                    EBorder border = otherItem.Value;
                    Vector3 pos = otherItem.Key;


                    Vector3 D0 = new Vector2(0, 0);
                    Vector3 D1 = new Vector2(1, 0);
                    Vector3 E0 = new Vector2(0, 1);
                    Vector3 E1 = new Vector2(1, 1);

                    Vector3 posForFirstAngle = pos;
                    Vector3 forwardVector = new Vector3(1, 0, 0);
                    Vector3 rigthVector = new Vector3(0, 0, 1);


                    // World units per texture pixel.
                    float scaleSideX = 0.013f;
                    float scaleSideY = 0.013f;
                    Vector3 dirToCentroid = localcunkCentroid - pos;
                    dirToCentroid.Normalize();


                    Vector3 val = dirToCentroid.normalized;
                    Texture2D borderTexture = getBorderSprite(border);
                    // Quad size is 0.013 times the texture size in pixels. A 64 by 64 texture
                    // gives a quad 0.832 units on each side.
                    float forwardTileCount = scaleSideX * borderTexture.width;
                    float rightTileCount = scaleSideY * borderTexture.height;

                    // Pushes the quad a third of its size toward the centroid and raises it by
                    // 0.1. For a 64-pixel texture with the centroid along +z, the offset is (0,
                    // 0.1, about 0.277).
                    Vector3 locVal = new Vector3(val.x * forwardTileCount / 3, 0.1f, val.z * rightTileCount / 3);
                    pos += locVal;

                    // The four corners are the quad's minimum corner, plus x, plus z, and plus
                    // both, centred on the pushed point. Every kind uses this same geometry.
                    Vector3 leftDownConrnerFirst = pos - rigthVector * rightTileCount / 2 - forwardVector *
                        forwardTileCount / 2;

                    Vector3 leftDownConrnerSecond = leftDownConrnerFirst + forwardVector
                   * forwardTileCount;
                    Vector3 leftDownConrnerThird = leftDownConrnerFirst + rigthVector * rightTileCount;

                    Vector3 leftDownConrnerFourth = leftDownConrnerThird + forwardVector
* forwardTileCount;



                    vertices.Add(leftDownConrnerFirst);
                    vertices.Add(leftDownConrnerSecond);
                    vertices.Add(leftDownConrnerThird);
                    vertices.Add(leftDownConrnerFourth);


                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);
                    normals.Add(Vector3.up);


                    // Quad n uses 4n to 4n+3 in the triangles (4n, 4n+2, 4n+1) and (4n+2, 4n+3,
                    // 4n+1). The UVs appended below follow the same four-vertex order.
                    int C0 = (numQuads * 4);
                    int C1 = (numQuads * 4) + 2;
                    int D2 = (numQuads * 4) + 1;

                    int E2 = (numQuads * 4) + 2;
                    int F = (numQuads * 4) + 3;
                    int F2 = (numQuads * 4) + 1;


                    triangles.Add(C0);
                    triangles.Add(C1);
                    triangles.Add(D2);
                    triangles.Add(E2);
                    triangles.Add(F);
                    triangles.Add(F2);

                    numQuads++;


                    // Only UVs differ by kind. ValidationChunkGrid emits only these six kinds, so
                    // each quad gets exactly four UVs to match its four vertices.
                    switch (border)
                    {

                        // With shittScale at 0.5, stepXL is 1.0 and stepYL is 0.5. Every corner
                        // case therefore maps its quad to the right half of the texture (u from
                        // 0.5 to 1), and the four cases differ only in how u and v are assigned to
                        // the corners, which rotates or mirrors the image.
                        case EBorder.LeftDownCorner:


                            float textStepX = 2f;
                            float textStepY = 1f;

                            float stepXL = shittScale * textStepX;
                            float stepYL = shittScale * textStepY;

                            D0 = new Vector2(stepXL, 1);
                            D1 = new Vector2(stepXL, 0);
                            E0 = new Vector2(stepYL, 1f);
                            E1 = new Vector2(stepYL, 0f);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);

                            break;
                        case EBorder.LeftUpCorner:


                            textStepX = 2f;
                            textStepY = 1f;

                            stepXL = shittScale * textStepX;
                            stepYL = shittScale * textStepY;

                            D0 = new Vector2(stepXL, 0);
                            D1 = new Vector2(stepYL, 0);
                            E0 = new Vector2(stepXL, 1f);
                            E1 = new Vector2(stepYL, 1f);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);
                            break;
                        case EBorder.RightDownCorner:




                            textStepX = 2f;
                            textStepY = 1f;

                            stepXL = shittScale * textStepX;
                            stepYL = shittScale * textStepY;

                            D0 = new Vector2(stepYL, 1);
                            D1 = new Vector2(stepXL, 1);
                            E0 = new Vector2(stepYL, 0f);
                            E1 = new Vector2(stepXL, 0f);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);
                            break;
                        case EBorder.RightUpCorner:

                            textStepX = 2f;
                            textStepY = 1f;

                            stepXL = shittScale * textStepX;
                            stepYL = shittScale * textStepY;

                            D0 = new Vector2(stepXL, 0);
                            D1 = new Vector2(stepXL, 1);
                            E0 = new Vector2(stepYL, 0f);
                            E1 = new Vector2(stepYL, 1f);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);
                            break;
                        // stepXL is 0 and stepYL is 0.5, so the quad shows the left half of the
                        // texture, with u running 0 to 0.5 along the quad's x edge.
                        case EBorder.UpDownLine:





                            textStepX = 0f;
                            textStepY = 1;

                            stepXL = shittScale * textStepX;
                            stepYL = shittScale * textStepY;

                            D0 = new Vector2(stepXL, 0);
                            D1 = new Vector2(stepYL, 0);
                            E0 = new Vector2(stepXL, 1);
                            E1 = new Vector2(stepYL, 1);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);
                            break;
                        // stepXL is 0.5 and stepYL is 0, so the quad shows the same left half as
                        // UpDownLine but with u reversed along x.
                        case EBorder.LeftRightLine:


                            textStepX = 1;
                            textStepY = 0;

                            stepXL = shittScale * textStepX;
                            stepYL = shittScale * textStepY;

                            D0 = new Vector2(stepXL, 0);
                            D1 = new Vector2(stepYL, 0);
                            E0 = new Vector2(stepXL, 1);
                            E1 = new Vector2(stepYL, 1);

                            uv.Add(D0);
                            uv.Add(D1);
                            uv.Add(E0);
                            uv.Add(E1);

                            break;
                    }

                }

                mesh.vertices = vertices.ToArray();
                mesh.triangles = triangles.ToArray();
                mesh.normals = normals.ToArray();
                mesh.uv = uv.ToArray();
                mesh.RecalculateBounds();
                mesh.RecalculateNormals();
                if (chunkFrameMaterial)
                {
                    // Instancing is turned on for the shared asset before copying, so the copy
                    // assigned to the renderer inherits it.
                    chunkFrameMaterial.enableInstancing = true;
                    mr.material = Instantiate(chunkFrameMaterial);
                }

                mf.mesh = mesh;
            }

            // Clears every child of this object, including fragments from the sprite path. Destroy
            // is deferred to the end of the frame, which keeps the child indices valid while the
            // loop runs.
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                Destroy(child);
            }
        }


        /// <summary>
        /// Sprite-object path: one fragment per border point, recorded in _elementBorders so that
        /// the next Clear can destroy it.
        /// </summary>
        void CreateBorder()
        {
            foreach (KeyValuePair<Vector3, EBorder> item in _dotChunkcBorders)
            {
                GameObject borderObject = CreateFragmentBorder(item.Key, item.Value);
                _elementBorders.Add(borderObject.gameObject);
            }
        }

        /// <summary>
        /// Collects cell corner positions from the same neighbour tests used in
        /// ValidationChunkGrid, reorders them into a closed loop, and adds their average to
        /// cunkCentroid. Unlike AddNewPoint, it does not remove duplicates, so a corner shared by
        /// two cells can appear twice.
        /// </summary>
        List<Vector3> ValidationChunkLine(List<ChunkCellInformation> cellInformations)
        {
            // Replaces the stored cell list with a copy sorted by grid x, then y.
            cellls = cellInformations.OrderBy(t => t.CellIndexPosition.x).ThenBy(c => c.CellIndexPosition.y).ToList();

            List<Vector3> allPoint = new List<Vector3>();
            foreach (ChunkCellInformation item in cellls)
            {

                Vector3 thisUpLeftCorner = item.PositionUpLeft;
                Vector3 thisUpRightCorner = item.PositionUpRight;
                Vector3 thisDownLeftCorner = item.PositionDownLeft;
                Vector3 thisDownRightCorner = item.PositionDownRight;

                var hasLeftNeighbour = item.CheckChilds(0);
                var hasRightNeighbour = item.CheckChilds(1);
                var hasTopNeighbour = item.CheckChilds(3);
                var hasDownNeighbour = item.CheckChilds(2);

                var hasTopLeftNeighbour = item.CheckChilds(4);
                var hasTopRightNeighbour = item.CheckChilds(5);
                var hasDownLeftNeighbour = item.CheckChilds(6);
                var hasDownRightNeighbour = item.CheckChilds(7);



                Vector2 pos = item.CellIndexPosition;


                // Each corner is tested with the same CheckChilds index combinations that
                // ValidationChunkGrid uses for corner kinds, so both methods pick corners by the
                // same rules.
                if (!item.CheckChilds(1) && !item.CheckChilds(6) && !item.CheckChilds(3))
                {
                    allPoint.Add(item.PositionDownLeft);
                }

                if (!item.CheckChilds(2) && !item.CheckChilds(7) && !item.CheckChilds(1))
                {
                    allPoint.Add(item.PositionDownRight);
                }


                if (!item.CheckChilds(0) && !item.CheckChilds(4) && !item.CheckChilds(3))
                {
                    allPoint.Add(item.PositionUpLeft);

                }
                else if (item.CheckChilds(4) && !item.CheckChilds(3))
                {
                    allPoint.Add(item.PositionUpLeft);
                }


                if (!item.CheckChilds(2) && !item.CheckChilds(5) && !item.CheckChilds(0))
                {
                    allPoint.Add(item.PositionUpRight);
                }
                else if (!item.CheckChilds(0) && item.CheckChilds(5) && item.CheckChilds(2))
                {
                    allPoint.Add(item.PositionUpRight);
                }
                else if (item.CheckChilds(0) && item.CheckChilds(2) && !item.CheckChilds(5))
                {
                    allPoint.Add(item.PositionUpRight);
                }
            }
            // Reorders the points as first, the middle ones, last, second-to-last, then first
            // again to close the loop. For [A,B,C,D,E], the result is [A,B,C,E,D,A].
            var outPut = new List<Vector3>();
            if (allPoint.Count > 0)
            {
                var prelast = allPoint[allPoint.Count - 2];
                var last = allPoint[allPoint.Count - 1];
                var first = allPoint[0];
                outPut.Add(first);
                // Copies indices 1 to Count-3. The last two points are appended afterward in
                // swapped order.
                for (int i = 1; i < allPoint.Count - 2; i++)
                {
                    var asssa = allPoint[i];

                    outPut.Add(asssa);
                }
                outPut.Add(last);
                outPut.Add(prelast);
                outPut.Add(first);

                // Averages the output, counting the first point twice because it appears at both
                // ends. The sum is added to the current value of cunkCentroid rather than starting
                // from zero.
                foreach (var item2 in outPut)
                {
                    cunkCentroid += item2;
                }
                cunkCentroid /= outPut.Count;
            }

            return outPut;
        }

        /// <summary>
        /// Decides, for every cell, which of its four corners are border points and what kind of
        /// piece each one gets, using the eight CheckChilds flags (indices 0 to 7).
        /// </summary>
        void ValidationChunkGrid(List<ChunkCellInformation> cellInformations)
        {

            // Starts from an empty list on every call, so points left over from a previous cell
            // set are discarded.
            _dotChunkcBorders.Clear();


            // For a cell whose eight flags are all false, four tests below match: the upper-left
            // corner becomes LeftUpCorner, the lower-left LeftDownCorner, the lower-right
            // RightDownCorner and the upper-right RightUpCorner. An isolated cell is therefore
            // framed by four corners.
            foreach (ChunkCellInformation item in cellInformations)
            {
                int count = 0;
                for (int i = 0; i < 8; i++)
                {
                    if (item.CheckChilds(i))
                    {
                        count += 1;
                    }
                }

                Vector2 pos = item.CellIndexPosition;


                // The order of these tests matters. AddNewPoint ignores a position that is already
                // registered, so when several tests, or neighbouring cells, target the same
                // corner, the first match keeps its kind. For example, with only flag 0 set, the
                // upper-right corner is registered here as LeftRightLine before any later test can
                // reach it.
                if (item.CheckChilds(0) && !item.CheckChilds(5) && !item.CheckChilds(2))
                {
                    AddNewPoint(item.PositionUpRight, EBorder.LeftRightLine);
                }

                if (item.CheckChilds(0) && !item.CheckChilds(4) && !item.CheckChilds(3))
                {
                    AddNewPoint(item.PositionUpLeft, EBorder.LeftRightLine);
                }

                if (item.CheckChilds(2) && !item.CheckChilds(7) && !item.CheckChilds(1))
                {
                    AddNewPoint(item.PositionDownRight, EBorder.UpDownLine);
                }


                if (item.CheckChilds(2) && !item.CheckChilds(5) && !item.CheckChilds(0))
                {
                    AddNewPoint(item.PositionUpRight, EBorder.UpDownLine);


                }



                // The next tests combine a diagonal flag (4 or 5) with a straight one to detect
                // inner bends. These corners receive corner kinds rather than line kinds.
                if (item.CheckChilds(5) && !item.CheckChilds(2))
                {
                    AddNewPoint(item.PositionUpRight, EBorder.LeftUpCorner);

                }
                if (item.CheckChilds(4) && !item.CheckChilds(3))
                {
                    AddNewPoint(item.PositionUpLeft, EBorder.RightUpCorner);

                }

                if (item.CheckChilds(0) && item.CheckChilds(2) && !item.CheckChilds(5))
                {
                    AddNewPoint(item.PositionUpRight, EBorder.LeftDownCorner);
                }

                // The last four tests handle outer corners, where all three relevant flags are
                // false. They match the four corners of the isolated-cell example above.
                if (!item.CheckChilds(0) && !item.CheckChilds(4) && !item.CheckChilds(3))
                {
                    AddNewPoint(item.PositionUpLeft, EBorder.LeftUpCorner);

                }


                if (!item.CheckChilds(1) && !item.CheckChilds(6) && !item.CheckChilds(3))
                {
                    AddNewPoint(item.PositionDownLeft, EBorder.LeftDownCorner);
                }

                if (!item.CheckChilds(0) && item.CheckChilds(5) && item.CheckChilds(2))
                {
                    AddNewPoint(item.PositionUpRight, EBorder.RightDownCorner);

                }


                if (!item.CheckChilds(2) && !item.CheckChilds(7) && !item.CheckChilds(1))
                {
                    AddNewPoint(item.PositionDownRight, EBorder.RightDownCorner);
                }



                if (!item.CheckChilds(2) && !item.CheckChilds(5) && !item.CheckChilds(0))
                {
                    AddNewPoint(item.PositionUpRight, EBorder.RightUpCorner);
                }
            }
        }

        /// <summary>
        /// Registers a border point unless one already lies within 0.1 units. A later kind aimed at
        /// a position that is already registered is silently dropped.
        /// </summary>
        void AddNewPoint(Vector3 position, EBorder eBorder)
        {
            var index = GetIndex(position);
            if (index != -1)
            {
                return;
            }
            _dotChunkcBorders.Add(new KeyValuePair<Vector3, EBorder>(position, eBorder));
        }

        /// <summary>
        /// Returns the index of the first stored point within 0.1 units of pos, or -1 from
        /// FindIndex when there is none. The search is linear, so building n points costs on the
        /// order of n squared distance checks.
        /// </summary>
        int GetIndex(Vector3 pos)
        {
            int indexSearch = 0;

            indexSearch = _dotChunkcBorders.FindIndex(g =>
            {
                // Using a distance tolerance instead of exact equality lets corners shared by
                // neighbouring cells merge despite small floating-point differences.
                if (Vector3.Distance(g.Key, pos) < 0.1f)
                {
                    return true;
                }
                return false;
            });
            return indexSearch;
        }

        /// <summary>
        /// Spawns one border fragment at a world position and picks its sprite and flip from the
        /// border kind.
        /// </summary>
        GameObject CreateFragmentBorder(Vector3 position, EBorder border)
        {
            ChunkFragmentBorder newFragment = Instantiate(_chunkFragmentBorder, transform);
            // Activation ensures the copy is visible even when the template object is kept
            // inactive.
            newFragment.gameObject.SetActive(true);
            newFragment.transform.localScale = new Vector3(1, 1, 1);
            newFragment.transform.position = position;
            // Raises the sorting order by 1000 over the template's own value, so the fragments are
            // drawn in front of lower-ordered sprites.
            newFragment.Image.sortingOrder += 1000;
            // The four corner kinds share sprites 0 and 1, and LeftUpCorner and LeftDownCorner use
            // them unflipped. RightDownCorner reuses sprite 0 flipped on y, and RightUpCorner
            // reuses sprite 1 flipped on x. The two line kinds use sprites 2 and 3.
            switch (border)
            {
                case EBorder.LeftDownCorner:
                    newFragment.Image.sprite = _borderSprites[1];
                    break;
                case EBorder.LeftUpCorner:
                    newFragment.Image.sprite = _borderSprites[0];
                    break;
                case EBorder.RightDownCorner:
                    newFragment.Image.sprite = _borderSprites[0];
                    newFragment.Image.flipY = true;
                    break;
                case EBorder.RightUpCorner:
                    newFragment.Image.sprite = _borderSprites[1];
                    newFragment.Image.flipX = true;
                    break;
                case EBorder.UpDownLine:
                    newFragment.Image.sprite = _borderSprites[2];
                    break;
                case EBorder.LeftRightLine:
                    newFragment.Image.sprite = _borderSprites[3];
                    break;
            }
            return newFragment.gameObject;
        }

        /// <summary>
        /// Applies a colour to the renderer's material. With no MeshRenderer, which is the case
        /// when only the sprite-object path has run, nothing happens.
        /// </summary>
        public void SetMeshColor(Color c)
        {
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();


            // Both _TintColor and _Color are set, so the tint takes effect whichever of the two
            // property names the material's shader exposes.
            if (meshRenderer != null)
            {
                meshRenderer.material.SetColor("_TintColor", c);
            }
            if (meshRenderer != null)
            {
                meshRenderer.material.SetColor("_Color", c);
            }

        }
    }
}
