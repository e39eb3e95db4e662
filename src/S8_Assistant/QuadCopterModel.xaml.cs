/*
 * Turns a 3D quad model to a given attitude. Rotation takes x, y and z in degrees and mixes x and
 * y through 45° projections into pitch and roll. It shows the three values in labels, builds a
 * quaternion from them and converts it to an axis and angle for QuadMode1's transform. Each call
 * replaces the transform, so the model shows an absolute attitude rather than a sum of past calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace S8_Assistant
{
    public partial class QuadCopterModel : UserControl
    {
        Vector3D postion=new Vector3D(0,0,-1000);

        //传入航姿参数，以xyz 旋转转图像

        public QuadCopterModel()
        {
            InitializeComponent();
        }
         // 欧拉角转四元数
        public Quaternion EulerAnglesToQuaternion(double x, double y, double z)
        {
            // 角度转弧度
            x = x * Math.PI / 180;
            y = y * Math.PI / 180;
            z = z * Math.PI / 180;

            // Quaternion components use half angles, so each radian value is halved before the
            // sines and cosines are taken.
            x *= 0.5f;
            y *= 0.5f;
            z *= 0.5f;

            double w;
            double sinX = Math.Sin(x);
            double sinZ = Math.Sin(z);
            double sinY = Math.Sin(y);
            double cosX = Math.Cos(x);
            double cosZ = Math.Cos(z);
            double cosY = Math.Cos(y);

            w = (cosY * cosX * cosZ + sinY * sinX * sinZ);
            x = (cosY * sinX * cosZ + sinY * cosX * sinZ);
            y = (cosY * cosX * sinZ - sinY * sinX * cosZ);
            z = (sinY * cosX * cosZ - cosY * sinX * sinZ);

            return new Quaternion(x,y, z, w);

        }
        public double angletorate(double angle)
        {
            return angle * (Math.PI) / (180);
        }
        public void Rotation(double x, double y, double z)
        {
            double pitch, roll, yaw;
            //     ZZ=Z;  &ZZ（ZAngle）
            //     XX=X*cos(135)+Y*sin(45); &XX（XAngle）
            //     YY=Y*cos(45)+sin(45)*X;   &YY（YAngle）

            double yaw_Z, pitch_X, roll_Y;
            yaw_Z = z;
            // cos 135° is about -0.707 and sin 45° about 0.707, so pitch is 0.707·(y − x) and roll
            // is 0.707·(x + y); for x=10, y=0 the labels read -7.1 and 7.1.
            pitch_X = x * Math.Cos(angletorate(135)) + y * Math.Sin(angletorate(45));
            roll_Y = y * Math.Cos(angletorate( 45)) + Math.Sin(angletorate( 45)) * x;
            L_Angle_P.Content = pitch_X.ToString("F1");
            L_Angle_R.Content = roll_Y.ToString("F1");
            L_Angle_Y.Content = yaw_Z.ToString("F1"); ;

            pitch=pitch_X; roll=roll_Y; yaw=yaw_Z;
            var cy = Math.Cos(yaw  / 2 * Math.PI / 180);
            var sy = Math.Sin(yaw  / 2 * Math.PI / 180);
            var cp = Math.Cos(pitch / 2 * Math.PI / 180);
            var sp = Math.Sin(pitch / 2 * Math.PI / 180);
            var cr = Math.Cos(roll / 2 * Math.PI / 180);
            var sr = Math.Sin(roll / 2 * Math.PI / 180);
            double cycp = cy * cp;
            double sysp = sy * sp;

            double w = cycp * cr - (sysp * sr);
            double axisX = (cycp  * sr + sysp * cr);


            
            // In the resulting axis, roll lies on X, yaw on Y and pitch on Z: with only pitch
            // nonzero, axisX and axisY are 0 and axisZ is sin(pitch/2).
            double axisY = (sy * cp * cr + cy * sp * sr);
            double axisZ = cy * sp * cr - sy * cp * sr;
             
            double angle = (2 * (Math.Acos(w) * 180 / Math.PI));
            double norm = axisX * axisX + axisY * axisY + axisZ * axisZ;
            // norm here is the squared length of the vector part. Near zero rotation, for example
            // all inputs 0 giving w=1 and angle 0, the axis is undefined, so the X axis is used
            // instead.
            if (norm < 0.001)
            {
                axisX = 1;
                axisZ=axisY=0;
            }
            else
            {
                norm = Math.Sqrt(norm);
                axisX = axisX / norm;
                axisZ /= norm;
                axisY /= norm;
            }
            QuadMode1.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(axisX, axisY, axisZ), angle));

        }
    }

}
