using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace ZenleVia.PlanetFactory.Tests
{
    public class CameraTests : GameTest
    {
        static CameraManager Cam => CameraManager.Instance;
        static Transform View => Camera.main.transform;
        Transform planet;

        // Hosts and lets the orbit camera settle on the player's planet.
        void HostAndSettle()
        {
            planet = BootAndHost().PlayerPlanet.transform;
            Step(90);
        }

        static void Hold(string path, int frames)
        {
            InputDevice.Press(path);
            Step(frames);
            InputDevice.Release(path);
            Step();
        }

        // The camera's offset from the planet and its up, in the planet's frame (the orbit view turns with the planet).
        (Vector3 offset, Vector3 up) OrbitView()
        {
            var toLocal = Quaternion.Inverse(planet.rotation);
            return (toLocal * (View.position - planet.position), toLocal * View.up);
        }

        static float Angle(Vector3 a, Vector3 b) => System.MathF.Acos(System.Math.Clamp(Vector3.Dot(a.normalized, b.normalized), -1f, 1f)) * Mathf.Rad2Deg;

        [Fact]
        public void OrbitFollowsOwnPlanetAndAnswersMoveRollZoom()
        {
            HostAndSettle();
            Assert.IsType<OrbitCameraState>(Cam.CurrentAction);
            Assert.Same(planet, Cam.TargetTransform);
            // The orbit lags the moving planet a little (smoothed follow): distances are compared, not taken as exact.
            var start = OrbitView();
            Assert.InRange(start.offset.magnitude, 8f, 12f);
            Assert.InRange(Angle(View.forward, planet.position - View.position), 0f, 5f);

            Hold("<Keyboard>/w", 30);
            Step(120);
            var moved = OrbitView();
            Assert.InRange(Angle(start.offset, moved.offset), 20f, 180f);
            Assert.InRange(moved.offset.magnitude, 8f, 12f);

            Hold("<Keyboard>/e", 30);
            var rolled = OrbitView();
            Assert.InRange(Angle(moved.up, rolled.up), 24f, 26f);

            // The mouse rolls only while HoldRoll is held.
            InputDevice.SetValue("<Mouse>/delta", new Vector2(30, 0));
            Step(2);
            Assert.InRange(Angle(rolled.up, OrbitView().up), 0f, 0.5f);
            InputDevice.Press("<Mouse>/middleButton");
            Step();
            InputDevice.SetValue("<Mouse>/delta", new Vector2(30, 0));
            Step(2);
            InputDevice.Release("<Mouse>/middleButton");
            Step();
            Assert.InRange(Angle(rolled.up, OrbitView().up), 24f, 26f);

            InputDevice.SetValue("<Mouse>/scroll/y", 48f);
            Step(90);
            Assert.InRange(rolled.offset.magnitude - OrbitView().offset.magnitude, 3.9f, 4.1f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ZoomStopsAtTheManagersLimits()
        {
            HostAndSettle();
            // Measured to the follow point the camera looks at (the planet is ahead of it by the follow lag).
            float Distance() => Vector3.Distance(View.position, Cam.FollowTransform.position);
            float start = Distance();
            InputDevice.SetValue("<Mouse>/scroll/y", 1000f);
            Step(90);
            Assert.InRange(start - Distance(), 10 - Cam.MinDistance - 0.2f, 10 - Cam.MinDistance + 0.2f);
            InputDevice.SetValue("<Mouse>/scroll/y", -1000f);
            Step(120);
            Assert.InRange(Distance() - start, Cam.MaxDistance - 10 - 0.2f, Cam.MaxDistance - 10 + 0.2f);
        }

        [Fact]
        public void CameraKeyTogglesFreeCamAndBackRestoringTheOrbitView()
        {
            HostAndSettle();
            InputDevice.SetValue("<Mouse>/scroll/y", 48f); // an orbit view other than the first one: distance 6
            Step(90);
            var orbit = OrbitView();
            Hold("<Keyboard>/c", 1);
            Assert.IsType<FreeCamState>(Cam.CurrentAction);

            // Look turns the view only while the right button is held: 120 degrees per second per unit, 15 -> 30 degrees.
            Vector3 forward = View.forward;
            InputDevice.SetValue("<Mouse>/delta", new Vector2(30, 0));
            Step(2);
            Assert.InRange(Angle(forward, View.forward), 0f, 0.01f);
            InputDevice.Press("<Mouse>/rightButton");
            Step();
            InputDevice.SetValue("<Mouse>/delta", new Vector2(15, 0));
            Step(2);
            InputDevice.Release("<Mouse>/rightButton");
            Step();
            Assert.InRange(Vector3.SignedAngle(forward, View.forward, Vector3.up), 29.5f, 30.5f);

            // Move at 10 units a second, 20 with CameraBoost; Q and E move down and up.
            Vector3 Offset() => View.position - planet.position;
            forward = View.forward;
            Vector3 before = Offset();
            Hold("<Keyboard>/w", 30);
            Assert.InRange(Vector3.Dot(Offset() - before, forward), 4.9f, 5.1f);
            before = Offset();
            InputDevice.Press("<Keyboard>/leftShift");
            Hold("<Keyboard>/w", 30);
            InputDevice.Release("<Keyboard>/leftShift");
            Assert.InRange(Vector3.Dot(Offset() - before, forward), 9.9f, 10.1f);
            before = Offset();
            Hold("<Keyboard>/e", 60);
            Hold("<Keyboard>/q", 30);
            Assert.InRange((Offset() - before).y, 4.9f, 5.1f);

            Hold("<Keyboard>/c", 1);
            Assert.IsType<OrbitCameraState>(Cam.CurrentAction);
            Step(90);
            var back = OrbitView();
            Assert.InRange(Vector3.Distance(orbit.offset, back.offset), 0f, 0.2f);

            // Without a target the free camera moves in world space.
            Cam.SetTarget(null, false);
            Hold("<Keyboard>/c", 1);
            forward = View.forward;
            before = View.position;
            Hold("<Keyboard>/w", 30);
            Assert.InRange(Vector3.Dot(View.position - before, forward), 4.9f, 5.1f);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TimedStatesRunForTheirDurationThenFinish()
        {
            HostAndSettle();
            var circling = new StaticOrbitState(Cam, 1f);
            Cam.PushAction(circling);
            Step(30);
            Assert.Same(circling, Cam.CurrentAction);
            Assert.InRange(Vector3.Distance(View.position, planet.position), 22.2f, 22.5f); // 20 out, 10 up (the planet moves on within a frame)
            Step(35);
            Assert.IsType<OrbitCameraState>(Cam.CurrentAction);

            var crazy = new FlyAroundLikeCrazyState(Cam, 0.5f);
            Cam.PushAction(crazy);
            for (int i = 0; i < 25; i++)
            {
                Step();
                Assert.Same(crazy, Cam.CurrentAction);
                Assert.InRange(Vector3.Distance(View.position, planet.position), Cam.MinDistance, Cam.MaxDistance);
            }
            Step(10);
            Assert.IsType<OrbitCameraState>(Cam.CurrentAction);
            Assert.Empty(Errors);
        }
    }
}
