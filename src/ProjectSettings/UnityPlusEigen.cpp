// UnityPlusEigen: the native plugin that the scripts call through DllImport, on Eigen.
// Every array is row-major; each array returned is new and freed by release.
#include <Eigen/Dense>

using namespace Eigen;

typedef Matrix<double, Dynamic, Dynamic, RowMajor> MatrixRowMajor;

static double* newArray(const MatrixXd& m, int offset = 0)
{
    double* vec = new double[offset + m.rows() * m.cols()];
    Map<MatrixRowMajor>(vec + offset, m.rows(), m.cols()) = m;
    return vec;
}

extern "C"
{
    double* getInverse(int rows, int cols, double* vec)
    {
        MatrixXd m = Map<MatrixRowMajor>(vec, rows, cols);
        return newArray(m.inverse());
    }

    // The full rows x rows orthogonal Q of the Householder QR of the rows x cols matrix.
    double* getQFromQR(int rows, int cols, double* vec)
    {
        MatrixXd m = Map<MatrixRowMajor>(vec, rows, cols);
        HouseholderQR<MatrixXd> qr(m);
        MatrixXd q = qr.householderQ();
        return newArray(q);
    }

    void release(double* ptr)
    {
        delete[] ptr;
    }

    // K v = lambda M v: the n eigenvalues in ascending order, then the eigenvectors,
    // element n + a * n + b being component a of eigenvector b.
    double* getEigenValuesAndVectors(int rowsM, int colsM, double* pArrayM, int rowsK, int colsK, double* pArrayK)
    {
        MatrixXd M = Map<MatrixRowMajor>(pArrayM, rowsM, colsM);
        MatrixXd K = Map<MatrixRowMajor>(pArrayK, rowsK, colsK);
        GeneralizedSelfAdjointEigenSolver<MatrixXd> solver(K, M);
        double* vec = newArray(solver.eigenvectors(), rowsM);
        for (int i = 0; i < rowsM; i++)
        {
            vec[i] = solver.eigenvalues()(i);
        }
        return vec;
    }
}
