/*
 * Stores a sparse constraint matrix and solves it by projected Gauss-Seidel relaxation. Each
 * ForceMatrix entry i is a list of (r, value) items, and a row's residual is a[i] plus Sum(x); the
 * first item of each list must be the diagonal. Contacts occupy pairs of rows, 2k for the normal
 * and 2k+1 for friction. Each step updates one contact's normal impulse and then derives its
 * friction impulse from it.
 */
using System.Collections.Generic;

namespace PDim2Rigid
{
    public class ForceMatrixItem
    {
        public int r;
        public float value;
    }

    public class ForceMatrixItemCol: List<ForceMatrixItem>
    {

        /// <summary>
        /// Pads with null items or drops items from the end until Count equals a; callers must fill
        /// the nulls.
        /// </summary>
        public void Resize(int a)
        {
            for (int i = Count; i < a; i++)
            {
                Add(null);
            }

            for (int i = Count - 1; i >= a; i--)
            {
                RemoveAt(i);
            }
        }

        /// <summary>
        /// Each item's value times x at its column r, summed. Example: items (r 0, value 2) and (r
        /// 3, value -1) with x[0] 1 and x[3] 4 give -2.
        /// </summary>
        public float Sum(float[] x)
        {
            ForceMatrixItem fmi;
            float ans = 0;
            for (int i= Count-1; i>=0; i--)
            {
                fmi = this[i];
                ans += fmi.value * x[fmi.r];
            }
            return ans;
        }
    };

    public class ForceMatrixItemColList: List<ForceMatrixItemCol>
    {

        public void Resize(int a)
        {
            for (int i = Count; i < a; i++)
            {
                Add(null);
            }

            for (int i = Count - 1; i >= a; i--)
            {
                RemoveAt(i);
            }
        }

    };

    public class ForceMatrix
    {
        /// <summary>
        /// Rows survive clear and are reused by setSize; colCount is the logical size, and matData
        /// may hold more entries.
        /// </summary>
        private ForceMatrixItemColList matData = new ForceMatrixItemColList();
        private int colCount = 0;

        public void clear()
        {
            colCount = 0;
        }

        /// <summary>
        /// Grows storage when needed but never shrinks it, and resizes each of the first col rows
        /// to row items. Passing row 0 empties them, so addRow starts each row with its diagonal.
        /// </summary>
        public void setSize(int col, int row)
        {
            colCount = col;
            if( matData.Count < col )
                matData.Resize(col);

            for (int i = col - 1; i >= 0; i--)
            {
                if (matData[i] == null)
                {
                    matData[i] = new ForceMatrixItemCol();
                }
                matData[i].Resize(row);
                ForceMatrixItemCol fmic = matData[i];
                for (int j = row-1; j >=0; j--)
                {
                    if (fmic[j] == null)
                    {
                        fmic[j] = new ForceMatrixItem();
                    }
                }
            }
        }

        /// <summary>
        /// The first item appended after setSize(col, 0) is the one the solver uses as the
        /// diagonal.
        /// </summary>
        public void addRow(int i, ForceMatrixItem fmi)
        {
            matData[i].Add(fmi);
        }

        public ForceMatrixItem lastRow(int i)
        {
            return matData[i][matData[i].Count - 1];
        }

        public int col()
        {
            return colCount;
        }

        public int row(int i)
        {
            return matData[i].Count;
        }

        public ForceMatrixItemCol cols(int col)
        {
            return matData[col];
        }

        public ForceMatrixItem items(int col, int row)
        {
            return matData[col][row];
        }

    };

    public class MatrixMath
    {
        static System.Random random = new System.Random();

        /// <summary>
        /// Runs four sweeps with step scales 1.05 and 0.95, then four with scale 1. Each sweep
        /// starts at a random position in indicies and wraps round, so every listed contact is
        /// visited once per sweep in a rotated order. x is updated in place and doubles as the
        /// starting guess.
        /// </summary>
        public static void solveSouhosei(ForceMatrix m, int[] indicies, float[] a, float[] x, float[] c)
        {
            // gauss seidel
            /*
            1 0 0 x0 
            0 1 0 x1 
            0 0 1 x2 
            m11 m12 m13 m11x0+m12x1+m13x2 + a0
            m21 m22 m23 m21x0+m22x1+m23x2 + a1
            m31 m32 m33 m31x0+m32x1+m33x2 + a2
            */

            int tmp_i;
            for (int times = 0; times < 4; times++)
            {
                tmp_i = random.Next(indicies.Length);
                solveSouhoseiStep(m, indicies, a, x, 1.05f, 0.95f,
                    c, tmp_i, indicies.Length);
                solveSouhoseiStep(m, indicies, a, x, 1.05f, 0.95f,
                    c, 0, tmp_i);
            }

            for (int times = 0; times < 4; times++)
            {
                tmp_i = random.Next(indicies.Length);
                solveSouhoseiStep(m, indicies, a, x, 1,1,
                    c, tmp_i, indicies.Length);
                solveSouhoseiStep(m, indicies, a, x, 1,1,
                    c, 0, tmp_i);
            }
        }

        /// <summary>
        /// Visits contacts indicies[bg] up to indicies[ed-1]. When the normal row's c is 0 or more,
        /// the normal impulse stays at or above 0 and friction is recomputed within ±|normal
        /// impulse · friction coefficient|. A negative c gives unclamped steps on both rows.
        /// </summary>
        static private void solveSouhoseiStep(ForceMatrix m, int[] indicies, float[] a, float[] x, float scale1, float scale2, float[] c, int bg, int ed)
        {
            int row;
            float tmp_1, tmp_2, dif;
            ForceMatrixItemCol fmiCol;
            
            for (int i = bg; i < ed; i++)
            {
                row = indicies[i];
                //摩擦
                fmiCol = m.cols(2 * row);
                tmp_1 = a[2 * row] + fmiCol.Sum(x);
                if (c[2 * row] >= 0)
                {
                    if (tmp_1 >= 0)
                    {
                        // Separating or resting residual: the impulse is stepped so the residual
                        // moves to zero, scaled by scale1, but not below zero, so it never pulls.
                        tmp_2 = -scale1 * tmp_1 / fmiCol[0].value;
                        x[2 * row] += tmp_2;
                        if (x[2 * row] < 0)
                            x[2 * row] = 0;
                    }
                    else
                    {
                        // tmp_2 is the residual without this contact's own impulse; if that alone
                        // is not closing, no impulse is needed. Example: diagonal 2, residual -1
                        // and x 0.2 give tmp_2 -1.4, and x rises by 0.95·0.5 to 0.675.
                        tmp_2 = tmp_1 - fmiCol[0].value * x[2 * row];
                        if (tmp_2 >= 0)
                            x[2 * row] = 0;
                        else
                            x[2 * row] -= scale2 * tmp_1 / fmiCol[0].value;
                    }
                    
                    // Friction is zeroed before its residual is taken, so the residual excludes
                    // its own term and the new value replaces the old one.
                    x[2 * row + 1] = 0;

                    fmiCol = m.cols(2 * row + 1);
                    tmp_2 = a[2 * row + 1] + fmiCol.Sum(x);
                    dif = System.Math.Abs(x[2 * row] * c[2 * row + 1]);
                    tmp_2 *= -1 / fmiCol[0].value;
                    // Example of the clamp: normal 0.5 and coefficient 0.9 give a limit of 0.45,
                    // so an unclamped -1.0 becomes -0.45.
                    if (System.Math.Abs(tmp_2) > dif)
                    {
                        if (tmp_2 < 0)
                        {
                            tmp_2 = -dif;
                        }
                        else
                        {
                            tmp_2 = dif;
                        }
                    }
                    x[2 * row + 1] = tmp_2;
                }
                else
                {
                    tmp_2 = -scale1 * tmp_1 / fmiCol[0].value;
                    x[2 * row] += tmp_2;

                    fmiCol = m.cols(2 * row + 1);
                    tmp_1 = a[2 * row + 1] + fmiCol.Sum(x);
                    tmp_2 = -scale1 * tmp_1 / fmiCol[0].value;
                    x[2 * row + 1] += tmp_2;
                }
            }
        }

        /// <summary>
        /// Ten rotated sweeps over all m.col()/2 contacts, with no index list; x is updated in
        /// place.
        /// </summary>
        public static void solveImpulse(ForceMatrix m, float[] a, float[] x, float[] c)
        {
            int tmp_i;
            for (int times = 0; times < 10; times++)
            {
                tmp_i = random.Next(m.col() / 2);
                solveImpulseStep(m, a, x, c, tmp_i, m.col() / 2);
                solveImpulseStep(m, a, x, c, 0, tmp_i);
            }

        }

        static private void solveImpulseStep(ForceMatrix m, float[] a, float[] x, float[] c, int bg, int ed)
        {
            int row;
            float tmp_1, tmp_3, dif;
            ForceMatrixItemCol fmiCol;

            //ノルマル方向
            for (int i = bg;
                i < ed;
                i++)
            {
                row = 2 * i;
                fmiCol = m.cols(row);
                tmp_1 = a[row] + fmiCol.Sum(x);

                //摩擦なし
                if (c[row] < 0)
                {
                    // Negative c: plain steps on both rows, scaled by 1 - c and not clamped.
                    tmp_3 = -(1 - c[row]) * tmp_1 / fmiCol[0].value;
                    x[row] += tmp_3;

                    fmiCol = m.cols(row + 1);
                    tmp_1 = a[row + 1] + fmiCol.Sum(x);

                    tmp_3 = -(1 - c[row]) * tmp_1 / fmiCol[0].value;
                    x[row + 1] += tmp_3;
                }
                else if (tmp_1 < 0)
                {
                    //(VN・n)*(1+e) - FC * (VT・f) >= 0
                    tmp_3 = -(1 + c[row]) * tmp_1 / fmiCol[0].value;
                    // Only a closing residual is treated, with the Newton step scaled by 1 + c.
                    // Example: c 0.4, residual -1 and diagonal 2 give 0.7. A residual of 0 or more
                    // leaves both impulses unchanged.
                    x[row] += tmp_3;

                    //FTを求める
                    fmiCol = m.cols(row + 1);
                    tmp_1 = a[row + 1] + fmiCol.Sum(x);

                    // Friction step: c_f times the normal step, opposite in sign to the friction
                    // residual, capped by c_f times the step that would cancel that residual.
                    // Example: normal step 0.7, c_f 0.9, residual -0.4 and diagonal 2 give
                    // candidate 0.63, cap 0.18 and step 0.18.
                    dif = System.Math.Abs(tmp_1 * c[row + 1] / fmiCol[0].value);

                    //FT = tmp_3 * f
                    if (tmp_1 < 0)
                    {
                        tmp_1 = tmp_3 * c[row + 1];
                    }
                    else
                    {
                        tmp_1 = -tmp_3 * c[row + 1];
                    }

                    if (System.Math.Abs(tmp_1) > dif)
                    {
                        if (tmp_1 < 0)
                        {
                            tmp_1 = -dif;
                        }
                        else
                        {
                            tmp_1 = dif;
                        }
                    }
                    x[row + 1] += tmp_1;

                }

            }

        }
    }
}
