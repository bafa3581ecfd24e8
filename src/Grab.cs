/*
 * After a camera render, while the static grab flag is set, reads a 384x384 region of the screen
 * into a texture. It samples pixels six to each side of every cell coordinate in coArr and folds
 * their colours into one running Vector3 sum. The sum is compared with the Solutions entry for the
 * current level, and a match calls GameManager's CheckSolved. Each pass then disables PieceCam and
 * clears the flag, so each setting of grab produces one check.
 */
using UnityEngine;
public class Grab : MonoBehaviour
{
    public GetClosestCell coArr;
	Texture2D myTex;
	/// <summary>
	/// left and right are the pixels 6 px either side of a cell; previous holds the previous cell's left.
	/// </summary>
	Color left; Color right; Color previous;
	/// <summary>
	/// Color.clear serves as the empty marker: a sample equal to it counts as no colour and is
	/// skipped in every branch below.
	/// </summary>
	Color fblack = Color.clear;
	Vector3 current = Vector3.zero;
    public GameManager GM;
    public Camera PieceCam;
    /// <summary>
    /// Static, so it is one flag shared by every Grab instance and can be set from other scripts;
    /// it is reset to false at the end of each check.
    /// </summary>
    public static bool grab = false;

    /// <summary>
    /// Indexed by GM.CurrentLevel - 1, so level 1 reads the first entry; a level above the array
    /// length would throw at the comparison.
    /// </summary>
    Vector3[] Solutions = {new Vector3(6.999831f, 7.748466f, 11.93266f), new Vector3(5.842584f, 6.49664f, 9.019838f), new Vector3(11.64295f, 13.18784f, 17.70657f), new Vector3(15.94261f, 17.76705f, 25.49919f), new Vector3(14.29338f, 18.20539f, 31.90127f), new Vector3(23.20765f, 26.80534f, 38.50291f), new Vector3(24.61559f, 27.5285f, 39.74211f), new Vector3(36.65442f, 43.95214f, 59.40185f), new Vector3(52.74572f, 60.78334f, 96.94476f), new Vector3(34.15767f, 40.69574f, 60.02031f), new Vector3(20.94833f, 27.38716f, 49.83345f),
    new Vector3(50.06118f, 57.09908f, 85.91009f), new Vector3(28.83357f, 16.3859f, 9.630804f), new Vector3(12.42911f, 7.389082f, 4.635802f), new Vector3(12.42911f, 7.389082f, 4.635802f), new Vector3(29.44366f, 15.43378f, 10.77168f), new Vector3(40.82484f, 22.69361f, 14.59483f), new Vector3(43.00294f, 25.01233f, 14.46389f),
    new Vector3(66.69071f, 37.97489f, 21.87316f), new Vector3(28.83357f, 16.3859f, 9.630804f), new Vector3(34.09205f, 18.4739f, 10.74802f), new Vector3(37.67215f, 17.78268f, 11.60786f), new Vector3(41.13295f, 23.88637f, 13.08487f), new Vector3(32.80235f, 17.11963f, 10.34997f),
    new Vector3(8.707974f, 5.544328f, 7.85947f), new Vector3(12.34431f, 8.420915f, 12.21087f), new Vector3(12.34431f, 8.420915f, 12.21087f), new Vector3(12.34431f, 8.420915f, 12.21087f), new Vector3(12.57582f, 8.741529f, 12.31562f), new Vector3(31.73095f, 22.94088f, 30.65839f), new Vector3(40.55289f, 21.52678f, 33.19178f), new Vector3(41.8015f, 22.78603f, 41.40471f), new Vector3(51.29066f, 31.4634f, 49.56074f),
    new Vector3(32.5302f, 18.47797f, 28.10968f), new Vector3(56.46254f, 31.38544f, 55.44743f), new Vector3(81.37631f, 57.23319f, 80.51084f), new Vector3(18.74584f, 28.46109f, 19.52057f), new Vector3(18.74584f, 28.46109f, 19.52057f), new Vector3(18.10962f, 27.34798f, 18.86839f), new Vector3(31.32152f, 45.84027f, 29.33942f), new Vector3(14.51745f, 23.36432f, 17.35431f), new Vector3(27.94429f, 44.71949f, 28.48268f), new Vector3(33.27883f, 56.9761f, 37.0979f),
    new Vector3(31.83505f, 46.91281f, 30.90992f), new Vector3(34.93536f, 55.69735f, 37.32795f), new Vector3(48.05423f, 68.87557f, 47.74045f), new Vector3(58.29629f, 96.50211f, 64.04755f), new Vector3(64.03896f, 104.8881f, 67.55333f), new Vector3(9.615349f, 10.78321f, 17.77904f), new Vector3(11.5934f, 12.94307f, 19.79285f), new Vector3(19.38805f, 20.26699f, 31.2286f), new Vector3(20.07291f, 10.91333f, 6.805091f), new Vector3(30.12375f, 17.67827f, 10.27792f),
    new Vector3(32.1489f, 19.31008f, 31.24586f), new Vector3(39.38708f, 21.24094f, 14.11494f), new Vector3(23.08189f, 35.12332f, 22.80325f), new Vector3(13.0553f, 19.88272f, 12.92578f), new Vector3(47.81282f, 29.9304f, 46.21835f), new Vector3(68.03351f, 31.64145f, 52.6422f), new Vector3(39.19545f, 52.0245f, 36.21663f), new Vector3(6.061131f, 6.796063f, 11.11857f), new Vector3(6.999831f, 7.748466f, 11.93266f), new Vector3(13.13282f, 11.63891f, 21.28221f), new Vector3(14.89672f, 17.04405f, 26.98922f), new Vector3(23.6898f, 24.55483f, 41.48908f), new Vector3(25.28918f, 27.26247f, 39.72435f), new Vector3(22.27237f, 14.22537f, 20.64958f), new Vector3(36.38084f, 23.846f, 34.48456f), new Vector3(23.94428f, 15.1082f, 23.55411f)};

    private void OnPostRender()
    {
        if (Grab.grab)
        {
            current = Vector3.zero;
            // A fresh texture is created for each check and destroyed once the sum is built, so
            // textures don't pile up across grabs.
            myTex = new Texture2D(384, 384);
            previous = fblack;

            myTex.ReadPixels(new Rect(0, 0, 384, 384), 0, 0, false);

            // Cell order matters because previous carries the left sample from one cell into the next.
            foreach (Vector2 point in coArr.coord)
            {
                left = myTex.GetPixel((int)point.x - 6, (int)point.y);
                right = myTex.GetPixel((int)point.x + 6, (int)point.y);

                // Links neighbouring cells: the previous cell's left sample is multiplied channel
                // by channel with this cell's left, but only when both that previous sample and
                // this cell's right are non-empty.
                if (previous!=fblack&&right!=fblack)
                {
                    current.x += previous.r * left.r;
                    current.y += previous.g * left.g;
                    current.z += previous.b * left.b;
                }

                // Updated before the branches below, so the next cell sees this left sample even
                // when it is empty, and an empty sample blocks the link at the next cell.
                previous = left;

                // Both sides present adds their product; for example, left (0.2, 0.4, 1) with
                // right (0.5, 0.5, 0.5) adds (0.1, 0.2, 0.5). One side alone adds that colour
                // unscaled, and both sides empty add nothing.
                if (left != fblack)
                {
                    if (right != fblack)
                    {
                        current.x += right.r * left.r;
                        current.y += right.g * left.g;
                        current.z += right.b * left.b;
                    }

                    else
                    {
                        current.x += left.r;
                        current.y += left.g;
                        current.z += left.b;
                    }

                }

                else if (right != fblack)
                {
                    current.x += right.r;
                    current.y += right.g;
                    current.z += right.b;
                }

            }
            
            Destroy(myTex);
            // The match is approximate, because summed float colours rarely land exactly on a
            // stored value.
            if (V3Equal(current, Solutions[GM.CurrentLevel - 1]))
            {
                GM.CheckSolved();
            }
            // The camera is switched off and the flag cleared whether or not the level was solved.
            PieceCam.enabled = false;
            Grab.grab = false;

        }
    }

    /// <summary>
    /// True when the squared distance is below 0.0001, meaning the vectors lie less than 0.01
    /// apart.
    /// </summary>
    public bool V3Equal(Vector3 a, Vector3 b)
    {
        return Vector3.SqrMagnitude(a - b) < 0.0001;
    }
}
