// Stand-in for android.app.FragmentManager and FragmentTransaction: posted commits, replace/add/remove, the back stack.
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
        internal readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        int state;

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.Id == id);
        public Fragment FindFragmentByTag(string tag) => added.LastOrDefault(f => f.Tag == tag);
        public int BackStackEntryCount => backStack.Count;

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

        public void PopBackStack() => Host.Post(() => PopBackStackImmediate());

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0) return false;
            FragmentTransaction t = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            t.Reverse();
            return true;
        }

        internal void Enqueue(FragmentTransaction t)
        {
            pending.Add(t);
            Host.Post(() => ExecutePendingTransactions());
        }

        // Fragments kept by the back stack go down with the activity too.
        internal void MoveTo(int newState)
        {
            state = newState;
            foreach (Fragment f in added.ToArray()) f.MoveToState(newState);
            if (newState == None)
                foreach (Fragment f in backStack.SelectMany(t => t.removed)) f.MoveToState(None);
        }

        internal void Add(Fragment f)
        {
            if (added.Contains(f)) return;
            f.manager = this;
            f.Activity = activity;
            added.Add(f);
            f.MoveToState(state);
        }

        // A fragment removed by a back-stack transaction keeps its instance: view destroyed, not the fragment.
        internal void Remove(Fragment f, bool keep)
        {
            if (!added.Remove(f)) return;
            f.MoveToState(keep ? Created : None);
            if (keep) return;
            f.manager = null;
            f.Activity = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        enum Op { Add, Replace, Remove }

        readonly FragmentManager manager;
        readonly List<(Op op, int container, Fragment fragment, string tag)> ops = new List<(Op, int, Fragment, string)>();
        internal readonly List<Fragment> removed = new List<Fragment>();
        bool backStack, committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        FragmentTransaction With(Op op, int container, Fragment fragment, string tag)
        {
            ops.Add((op, container, fragment, tag));
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => With(Op.Add, 0, fragment, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => With(Op.Add, containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => With(Op.Add, containerViewId, fragment, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => With(Op.Replace, containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => With(Op.Replace, containerViewId, fragment, tag);
        public FragmentTransaction Remove(Fragment fragment) => With(Op.Remove, fragment.Id, fragment, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            backStack = true;
            return this;
        }

        public int Commit()
        {
            if (committed) throw new Java.Lang.RuntimeException("commit already called");
            committed = true;
            manager.Enqueue(this);
            return backStack ? manager.BackStackEntryCount : -1;
        }

        public int CommitAllowingStateLoss() => Commit();

        internal void Run()
        {
            foreach (var (op, container, fragment, tag) in ops)
            {
                if (op == Op.Replace)
                    foreach (Fragment old in manager.added.Where(f => f.Id == container && f != fragment).ToList())
                    {
                        removed.Add(old);
                        manager.Remove(old, backStack);
                    }
                if (op == Op.Remove)
                {
                    removed.Add(fragment);
                    manager.Remove(fragment, backStack);
                    continue;
                }
                if (!manager.added.Contains(fragment))
                {
                    fragment.Id = container;
                    fragment.Tag = tag;
                }
                manager.Add(fragment);
            }
            if (backStack) manager.backStack.Add(this);
        }

        internal void Reverse()
        {
            for (int i = ops.Count - 1; i >= 0; i--)
                if (ops[i].op != Op.Remove) manager.Remove(ops[i].fragment, false);
            foreach (Fragment f in removed) manager.Add(f);
            removed.Clear();
        }
    }
}
