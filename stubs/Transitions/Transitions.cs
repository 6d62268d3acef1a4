// Stand-in for the Transitions animation library (outside code that no registry serves): it moves
// numeric properties to their destinations over the given time, eased in and out, on the UI
// thread, then raises TransitionCompletedEvent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Transitions
{
    public static class TransitionTypes
    {
        public class EaseInEaseOut
        {
            public EaseInEaseOut(int milliseconds)
            {
                Milliseconds = milliseconds;
            }

            public int Milliseconds { get; }
        }
    }

    public class Transition
    {
        public class Args : EventArgs
        {
        }

        private class Property
        {
            public object Target;
            public PropertyInfo Info;
            public double Start;
            public double Destination;
        }

        private readonly int _milliseconds;
        private readonly List<Property> _properties = new List<Property>();
        private readonly Stopwatch _clock = new Stopwatch();
        private Timer _timer;

        public event EventHandler<Args> TransitionCompletedEvent;

        public Transition(TransitionTypes.EaseInEaseOut transitionType)
        {
            _milliseconds = transitionType.Milliseconds;
        }

        public void Add(object target, string property, object destination)
        {
            var info = target.GetType().GetProperty(property);
            _properties.Add(new Property
            {
                Target = target,
                Info = info,
                Start = Convert.ToDouble(info.GetValue(target, null)),
                Destination = Convert.ToDouble(destination),
            });
        }

        /// <summary>
        /// A Windows Forms timer ticks on the thread that calls Run, which is the UI thread.
        /// </summary>
        public void Run()
        {
            _clock.Start();
            _timer = new Timer { Interval = 15 };
            _timer.Tick += (sender, args) => Step();
            _timer.Start();
        }

        private void Step()
        {
            var elapsed = _milliseconds <= 0 ? 1 : Math.Min(1, _clock.ElapsedMilliseconds / (double)_milliseconds);
            // Sinusoidal ease: slow at both ends, fastest in the middle.
            var eased = (1 - Math.Cos(elapsed * Math.PI)) / 2;
            foreach (var property in _properties)
            {
                var value = property.Start + (property.Destination - property.Start) * eased;
                var type = property.Info.PropertyType;
                property.Info.SetValue(property.Target, type == typeof(double) ? value : Convert.ChangeType(Math.Round(value), type), null);
            }
            if (elapsed < 1) return;
            _timer.Stop();
            _timer.Dispose();
            TransitionCompletedEvent?.Invoke(this, new Args());
        }
    }
}
