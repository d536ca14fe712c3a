/*
 * Fills a 3D grid of points that covers a Bounds, with points edgeLength apart. The grid is
 * anchored on the centre of the bounds. Each axis walks outward from the centre until it reaches
 * or passes the min and max. The resulting min corner is the grid origin, and the per-axis counts
 * size the flat positions array.
 */
using UnityEngine;

namespace UniColliderInterpolator {
    public static class BoundsDivider {
        public static void Divide( Bounds bounds, float edgeLength, out Vector3[] positions, out int xDivisionCount, out int yDivisionCount, out int zDivisionCount ) {
            Vector3 min, max;
            GetMinMax( bounds, out min, out max );
            // Anchoring on the centre means one grid point always sits at the centre. An axis with
            // zero extent therefore gets a count of 1.
            Vector3 minMax = ( min + max ) / 2;

            xDivisionCount = 1;

            float xMin = minMax.x;
            // Example: with min.x 0, max.x 4 and edgeLength 1.5, the centre is 2. The down loop
            // reaches -1 and the up loop reaches 5, giving a count of 5 at -1, 0.5, 2, 3.5 and 5.
            while( xMin > min.x ) {
                xMin -= edgeLength;
                xDivisionCount++;
            }

            float xMax = minMax.x;
            while( xMax < max.x ) {
                xMax += edgeLength;
                xDivisionCount++;
            }

            yDivisionCount = 1;

            float yMin = minMax.y;
            while( yMin > min.y ) {
                yMin -= edgeLength;
                yDivisionCount++;
            }

            float yMax = minMax.y;
            while( yMax < max.y ) {
                yMax += edgeLength;
                yDivisionCount++;
            }

            zDivisionCount = 1;

            float zMin = minMax.z;
            while( zMin > min.z ) {
                zMin -= edgeLength;
                zDivisionCount++;
            }

            float zMax = minMax.z;
            while( zMax < max.z ) {
                zMax += edgeLength;
                zDivisionCount++;
            }

            // Each count equals the number of steps plus the centre point; the loops below visit
            // that many points on each axis, from the minimum, edgeLength apart.
            positions = new Vector3[ xDivisionCount * yDivisionCount * zDivisionCount ];

            int i = 0;
            // z varies fastest, so point (x, y, z) is stored at index (x * yDivisionCount + y) *
            // zDivisionCount + z.
            for( int x = 0; x < xDivisionCount; ++x ) {
                for( int y = 0; y < yDivisionCount; ++y ) {
                    for( int z = 0; z < zDivisionCount; ++z, ++i ) {
                        positions[ i ] = new Vector3( xMin + x * edgeLength, yMin + y * edgeLength, zMin + z * edgeLength );
                    }
                }
            }
        }

        static void GetMinMax( Bounds bounds, out Vector3 min, out Vector3 max ) {
            Vector3 min2 = bounds.min;
            Vector3 max2 = bounds.max;

            // Only z is put into ascending order, so the z loops in Divide start from the lower
            // value. x and y are used as Bounds gives them.
            float z = Mathf.Min( min2.z, max2.z );
            float z2 = Mathf.Max( min2.z, max2.z );

            min2.z = z;
            max2.z = z2;

            min = min2;
            max = max2;
        }
    }
}
