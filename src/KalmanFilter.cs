/*
 * Runs a linear discrete Kalman filter on a small dense Matrix struct, with one-axis and
 * three-axis position/velocity filters built on it. A subclass sets A, Q, R and z, then calls
 * Proceed. Proceed does one predict-and-update step and keeps the estimate in x_1 and its
 * covariance in Pk_1 for the next call. Init must run first because it sizes the state and sets H
 * and the starting covariance to identity.
 */
using UnityEngine;
using System;
using System.Globalization;

/// <summary>
/// Subclasses own the model matrices; Proceed only reads A, Q, R, H and z and updates x_1 and Pk_1.
/// </summary>
public abstract class DiscreteKalmanFilter {
    protected Matrix x;
    /// <summary>
    /// Current state estimate, zero after Init and replaced by each Proceed.
    /// </summary>
    protected Matrix x_1;
    protected Matrix z;
    protected Matrix A;
    protected Matrix Q;
    protected Matrix R;
    protected Matrix H;
    /// <summary>
    /// Estimate covariance carried between steps, identity after Init.
    /// </summary>
    protected Matrix Pk_1;
    private int dimension;
    public bool generate_report;
    public string report;

    protected DiscreteKalmanFilter(){
        
    }
    protected void Init(int _dim){
        Pk_1 = new Matrix(_dim);
        H = new Matrix(_dim);
        x = new Matrix(_dim, 1);
        x_1 = new Matrix(_dim, 1); 
        dimension = _dim;
    }   
    /// <summary>
    /// Predicts with x = A·x_1 and P = A·P·Aᵀ + Q, then corrects with gain K = P·Hᵀ·(H·P·Hᵀ + R)⁻¹.
    /// The order matters because both the gain and the new covariance use the predicted P_3, not
    /// the previous Pk_1.
    /// </summary>
    protected void Proceed(){
        this.report=string.Empty;
        Matrix xk_ = A * x_1;
        Matrix P_ = A * Pk_1;            
        Matrix P_2 = P_ * A.GetTranspose();
        Matrix P_3 = P_2 + Q;
        Matrix Ht = H.GetTranspose();
        Matrix K = P_3 * Ht * (H * P_3 * Ht + R).Inverse();
        // Subtraction is written as adding the product scaled by -1, giving x_1 = prediction +
        // K·(z − H·prediction).
        x_1 = xk_ + K * (z + H * xk_ * -1d);
        // (I − K·H)·P_3, where new Matrix(dimension) is the identity.
        Pk_1 = (new Matrix(dimension) + K * H * -1d) * P_3;
    }

    private void AddReportEntry(string entry){
        if(generate_report)
        report += entry+";";
    }
}

/// <summary>
/// A struct that holds a reference to its array, so copies share data and Set on one copy is seen
/// by all. Every operator returns a new array, and a default-constructed Matrix has no array at
/// all.
/// </summary>
public struct Matrix {
    private double[,] data;
    private int rows;
    private int cols;

    /// <summary>
    /// Wraps the given array without copying it and takes its dimensions from it.
    /// </summary>
    public Matrix(double[,] _data){
        this.data = _data;
        rows=_data.GetLength(0);
        cols=_data.GetLength(1);
    }

    public Matrix(int r, int c){
        this.data = new double[r, c];
        this.rows = r;
        this.cols = c;
        for(int i=0;i<r;i++){
            for (int j = 0; j < c; j++) {
                this.data[i, j] = 0;
            }
        }
    }
    /// <summary>
    /// Square identity of size r; e.g. r = 2 gives (1,0)(0,1).
    /// </summary>
    public Matrix(int r){
        this.data = new double[r, r];
        this.rows = r; this.cols = r;
        for (int i = 0; i < r; i++) {
            for (int j = 0; j < r; j++) {
                if (i == j)
                    this.data[i, j] = 1;
                else
                    this.data[i, j] = 0;
            }
        }
    }

    public void Set(int row, int col, double value){
        // Out-of-range writes throw, while Get below returns NaN for the same indices.
        if (row < 0 || row >= this.rows|| col < 0 || col >= this.cols) {
            throw new Exception("Invalid Dimension");
        }
        this.data[row, col]=value;
    }

    public double Get(int row, int col){
        if (row < 0 || row >= this.rows || col < 0 || col >= this.cols){
            return double.NaN;
        }
        return this.data[row, col];
    }

    public Matrix GetTranspose() {
        var d2 = new double[cols, rows];
        for (int i = 0; i < this.cols; i++) {
            for (int j = 0; j < this.rows; j++) {
                d2[i, j] = this.data[j, i];
            }
        }
        return new Matrix(d2);       
    }
    

    public static Matrix operator +(Matrix m1, Matrix m2){
        if (m1.cols!=m2.cols || m1.rows!=m2.rows) {
            throw new Exception("Invalid dimension" + m1.cols + "!=" + m2.rows);
        }
        var m = new double[m1.rows, m1.cols];
        for (int i = 0; i < m1.rows; i++) {
            for (int j = 0; j < m1.cols; j++) {
                // The new array starts at zero, so += here is a plain element-wise sum.
                m[i, j] += m1.data[i, j] + m2.data[i, j];
            }
        }
        return new Matrix(m);
    }

    /// <summary>
    /// Standard row-by-column product; the result has m1's rows and m2's columns, e.g. 2×2 times
    /// 2×1 gives 2×1.
    /// </summary>
    public static Matrix operator *(Matrix m1, Matrix m2){
        if (m1.cols != m2.rows) {
            throw new Exception("Invalid dimension" + m1.cols + "!=" + m2.rows); 
        }
        uint n = (uint)m1.cols;
        var m = new double[m1.rows, m2.cols];
        for (int i = 0; i < m1.rows; i++) {
            for (int j = 0; j < m2.cols; j++) {
                double scale=0;
                for (uint l = 0; l < n; l++) {
                    scale += m1.data[i, l] * m2.data[l, j];
                }
                m[i, j] = scale;
            }
        }
        return new Matrix(m);
    }

    /// <summary>
    /// Used with -1 to express subtraction, since no minus operator is defined.
    /// </summary>
    public static Matrix operator *(Matrix m1, double scalar){
        var m = new double[m1.rows, m1.cols];
        for (int i = 0; i < m1.rows; i++) {
            for (int j = 0; j < m1.cols; j++) {
                m[i, j] = m1.data[i,j]*scalar;
            }
        }
        return new Matrix(m);
    }
    

    /// <summary>
    /// Uses the closed form for 2×2 and otherwise expands along the first row with alternating
    /// signs, recursing on minors. A 1×1 matrix reaches RemoveRowCol and throws. Example: identity
    /// 3×3 gives 1·det(I₂) − 0 + 0 = 1.
    /// </summary>
    public double Determinant(){
        if(this.rows!=this.cols){
            throw new Exception("Invalid dimension" + rows + "!=" + cols);
        }
        int d = rows;
        double det=0;
        if(d==2){
            det = this.data[0, 0] * this.data[1, 1] - this.data[0, 1] * this.data[1, 0];
        }else{
            for (int i = 0; i < d; i++) {
                var k = i % 2==0 ? 1 : -1;
                det += k * this.data[0, i] * RemoveRowCol(0, (uint)i).Determinant();
            }
        }        
        return det;        
    }

    /// <summary>
    /// Returns the adjugate divided by the determinant. A zero determinant yields infinities or NaN
    /// rather than an exception, and the cofactor recursion's cost grows factorially with size.
    /// </summary>
    public Matrix Inverse(){
        if (this.rows != this.cols){
            throw new Exception("Invalid dimension" + rows + "!=" + cols);
        }
        int d = this.rows;
        double det = this.Determinant();
        if (d == 2) {
            // Example: ((2,1),(1,1)) has determinant 1 and inverse ((1,-1),(-1,2)).
            double[,] m1 = { { this.data[1, 1] / det, -this.data[0, 1] / det }, { -this.data[1, 0] / det, this.data[0, 0] / det } };
            return new Matrix(m1);
        } else{
            var m1 = new double[this.cols, this.rows];
            for (int i = 0; i < this.cols; i++) {
                for (int j = 0; j < this.rows; j++) {
                    var k = (i + j) % 2 == 0 ? 1 : -1;
                    // Row and column are swapped when taking the minor, so this fills the
                    // transposed cofactor matrix, the adjugate.
                    m1[i, j] = k * RemoveRowCol((uint)j, (uint)i).Determinant() / det;
                }
            }            
            return new Matrix(m1);
        }
    }
    /// <summary>
    /// Copies every element except the given row and column into a matrix one smaller in each
    /// dimension.
    /// </summary>
    private Matrix RemoveRowCol(uint rowToRemove, uint colToRemove) {
        if (this.rows < 2 || this.cols < 2) {
            throw new Exception("Impossible romove rows:"+rows+" cols:"+cols);
        }
        var m = new double[rows-1, cols-1];
        int s = 0;
        for (int i = 0; i < this.rows; i++) {
            if (i==rowToRemove){
                continue;
            }
           
            int t = 0;
            for (int j = 0; j < this.cols; j++) {
                if (j == colToRemove) {
                    continue;
                }
                m[s, t] = this.data[i, j];
                t++;
            }
            s++;

        }
        return new Matrix(m);
    }

    /// <summary>
    /// Each row in parentheses, two decimals, invariant culture, e.g. "(1.00,0.00)(0.00,1.00)".
    /// </summary>
    public override string ToString()
    {
        string str = string.Empty;
        for (int i = 0; i < this.rows; i++){            
            str += "(";
            for (int j = 0; j < this.cols-1; j++) {
                str += this.data[i, j].ToString("0.00",System.Globalization.CultureInfo.InvariantCulture) + ",";
            }
            str += this.data[i, this.cols-1].ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            str += ")";
        }
        return str;
    }
}

/// <summary>
/// Tracks one coordinate as state (position, velocity) and measures both, with H left as identity.
/// </summary>
public class KalmanFilter_1DPosition : DiscreteKalmanFilter {
    public double positionVariance;
    public double velocityVariance;
    public double positionMeasurementVariance;
    public double velocityMeasurementVariance;
    public double friction_model = 0;
    public double velocity_model;

    public float lastPosition;
    public float lastVelocity;
    

    /// <summary>
    /// Q and R are built while the variance fields are still zero; Filter overwrites their
    /// diagonals before every step.
    /// </summary>
    public KalmanFilter_1DPosition() {
        this.z = new Matrix(2, 1);
        // Position advances by velocity each step; the lower-right entry is replaced by
        // friction_model in Filter.
        double[,] _A = { { 1, 1 }, { 0, 1 } };
        

        this.A = new Matrix(_A);

        double[,] _Q = { { positionVariance, 0 }, { 0, velocityVariance } };
        this.Q = new Matrix(_Q);
        double[,] _R = { { positionMeasurementVariance, 0 }, { 0, velocityMeasurementVariance } };
        this.R = new Matrix(_R);

        this.Init(2);
    }

    /// <summary>
    /// Example with all variances 1 and friction_model 0 on a fresh filter: input 2 gives z =
    /// (2,2), P_3 = diag(3,1), K = diag(0.75,0.5), and the returned position is 1.5.
    /// </summary>
    public float Filter(float position) {
        // Velocity is the difference from the previous input, so on the first call it equals the
        // position itself because lastPosition starts at 0.
        var measuredVelocity = position - this.lastPosition;
        this.lastPosition = position;
        var acelerationEstimator = Mathf.Clamp(Mathf.Abs(measuredVelocity - lastVelocity), 0.1f, 1000);
        this.lastVelocity = measuredVelocity;


        this.Q.Set(0, 0, positionVariance);
        this.Q.Set(1, 1, velocityVariance);
        this.R.Set(0, 0, positionMeasurementVariance);
        this.R.Set(1, 1, velocityMeasurementVariance);
        this.z.Set(0, 0, position);
        this.z.Set(1, 0, measuredVelocity);
        this.A.Set(1, 1, friction_model);
        this.Proceed();
        // Only the filtered position is returned; the velocity estimate stays in x_1 for the next
        // step.
        return (float)x_1.Get(0, 0);
    }
}

/// <summary>
/// Six-element state of three positions then three velocities, both measured directly, with H left
/// as identity.
/// </summary>
public class KalmanFilter_3DPosition : DiscreteKalmanFilter{
    public double positionVariance;
    public double velocityVariance;
    public double positionMeasurementVariance;
    public double velocityMeasurementVariance;
    public double friction_model = 0;
    public double velocity_model;

    public Vector3 lastVelocity;

    public KalmanFilter_3DPosition(){
        this.z = new Matrix(6, 1);
        // Each position row adds its matching velocity; the velocity diagonal is replaced by
        // friction_model in Filter.
        double[,] _A = { { 1, 0, 0, 1, 0, 0 }, 
                         { 0, 1, 0, 0, 1, 0 }, 
                         { 0, 0, 1, 0, 0, 1 },
                         { 0, 0, 0, 1, 0, 0 }, 
                         { 0, 0, 0, 0, 1, 0 }, 
                         { 0, 0, 0, 0, 0, 1 } 
                       };
        this.A = new Matrix(_A);

        double[,] _Q = { { positionVariance,0,0,0,0,0},
                         {0,positionVariance,0,0,0,0},
                         {0,0,positionVariance,0,0,0},
                         {0,0,0,velocityVariance,0,0},
                         {0,0,0,0,velocityVariance,0},
                         {0,0,0,0,0,velocityVariance}
                       };

        this.Q = new Matrix(_Q);
        double[,] _R = { { positionMeasurementVariance, 0, 0, 0, 0, 0 }, 
                         { 0, positionMeasurementVariance, 0, 0, 0, 0 },
                         { 0, 0, positionMeasurementVariance, 0, 0, 0 },
                         { 0, 0, 0, velocityMeasurementVariance, 0, 0 }, 
                         { 0, 0, 0, 0, velocityMeasurementVariance, 0 }, 
                         { 0, 0, 0, 0, 0, velocityMeasurementVariance } 
        };
        
        
        this.R = new Matrix(_R);
        
        this.Init(6);
    }

    public Vector3 Filter(Vector3 position,Vector3 velocity)
    {
        // The difference between the supplied velocity and the previous one, stored per axis for
        // scaling Q below.
        Vector3 measuredVelocity = velocity - this.lastVelocity;
        this.lastVelocity = velocity;

        // Clamping to at least 0.1 bounds the division below, so each velocity process noise is at
        // most ten times velocityVariance·velocity_model.
        measuredVelocity.x = Mathf.Clamp(Mathf.Abs(measuredVelocity.x), 0.1f, 1000);
        measuredVelocity.y = Mathf.Clamp(Mathf.Abs(measuredVelocity.y), 0.1f, 1000);
        measuredVelocity.z = Mathf.Clamp(Mathf.Abs(measuredVelocity.z), 0.1f, 1000);

        double frictionEstimator = 0;
        if (this.velocity_model != 0)
        {
            frictionEstimator = Mathf.Clamp01((float)(Vector3.Magnitude(velocity) / this.velocity_model));
        }
        else
        {
            frictionEstimator = 1;
        }

        double tremBoot = 0;
        if (Vector3.Magnitude(velocity) != 0) { 
            tremBoot = Mathf.Clamp01((float) (this.friction_model * Vector3.Magnitude(velocity)));
        }

        this.Q.Set(0, 0, positionVariance);
        this.Q.Set(1, 1, positionVariance);
        this.Q.Set(2, 2, positionVariance);
        // Larger velocity changes give smaller process noise; e.g. velocityVariance 1,
        // velocity_model 2 and a change of 0.05 (clamped to 0.1) gives 20.
        this.Q.Set(3, 3, velocityVariance * velocity_model/measuredVelocity.x );
        this.Q.Set(4, 4, velocityVariance * velocity_model/measuredVelocity.y );
        this.Q.Set(5, 5, velocityVariance * velocity_model/measuredVelocity.z );
        this.R.Set(0, 0, positionMeasurementVariance);
        this.R.Set(1, 1, positionMeasurementVariance);
        this.R.Set(2, 2, positionMeasurementVariance);
        this.R.Set(3, 3, velocityMeasurementVariance);
        this.R.Set(4, 4, velocityMeasurementVariance);
        this.R.Set(5, 5, velocityMeasurementVariance);
        // Unlike the one-axis filter, the measured velocity is taken as given, not derived from
        // successive positions.
        this.z.Set(0, 0, position.x);
        this.z.Set(1, 0, position.y);
        this.z.Set(2, 0, position.z);
        this.z.Set(3, 0, velocity.x);
        this.z.Set(4, 0, velocity.y);
        this.z.Set(5, 0, velocity.z);
        // friction_model scales each velocity from one step to the next; 0 drops it and 1 keeps
        // it.
        this.A.Set(3, 3, friction_model);
        this.A.Set(4, 4, friction_model);
        this.A.Set(5, 5, friction_model);


        this.Proceed();

        // Returns the three filtered positions; the velocity estimates stay in x_1.
        return new Vector3((float)x_1.Get(0,0), (float)x_1.Get(1, 0), (float)x_1.Get(2, 0));
    }
}
