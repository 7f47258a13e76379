// Stand-in for android.app.FragmentManager and FragmentTransaction: posted commits of replace; there is no back stack.
using System.Collections.Generic;
using System.Linq;
using AndroidStandIn;

namespace Android.App
{
    public class FragmentManager : Java.Lang.Object
    {
        internal const int None = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;

        readonly Activity activity;
        internal readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        int state;

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public bool ExecutePendingTransactions()
        {
            bool any = pending.Count > 0;
            while (pending.Count > 0)
            {
                FragmentTransaction t = pending[0];
                pending.RemoveAt(0);
                t.Run();
            }
            return any;
        }

        // Nothing is ever on the back stack: the pending transactions run and nothing is popped.
        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return false;
        }

        internal void Enqueue(FragmentTransaction t)
        {
            pending.Add(t);
            Host.Post(() => ExecutePendingTransactions());
        }

        internal void MoveTo(int newState)
        {
            state = newState;
            foreach (Fragment f in added.ToArray()) f.MoveToState(newState);
        }

        internal void Add(Fragment f)
        {
            if (added.Contains(f)) return;
            f.Activity = activity;
            added.Add(f);
            f.MoveToState(state);
        }

        internal void Remove(Fragment f)
        {
            if (!added.Remove(f)) return;
            f.MoveToState(None);
            f.Activity = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(int container, Fragment fragment)> ops = new List<(int, Fragment)>();
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            // Android rejects a zero containerViewId with IllegalArgumentException; this Replace
            // accepts any id.
            ops.Add((containerViewId, fragment));
            return this;
        }

        public int Commit()
        {
            // Android throws IllegalStateException with this message and also refuses a commit
            // after the state is saved; here the type is RuntimeException and no saved state is
            // checked.
            if (committed) throw new Java.Lang.RuntimeException("commit already called");
            committed = true;
            manager.Enqueue(this);
            return -1;
        }

        internal void Run()
        {
            foreach (var (container, fragment) in ops)
            {
                foreach (Fragment old in manager.added.Where(f => f.Id == container && f != fragment).ToList())
                    manager.Remove(old);
                if (!manager.added.Contains(fragment))
                    fragment.Id = container;
                manager.Add(fragment);
            }
        }
    }
}
