namespace LibNoise.Xna
{
    /// <summary>
    /// Base of every noise module: holds the source modules an operator reads and returns a
    /// value for each point.
    /// </summary>
    public abstract class ModuleBase
    {
        protected ModuleBase[] m_modules;

        protected ModuleBase(int count)
        {
            m_modules = new ModuleBase[count];
        }

        public virtual ModuleBase this[int index]
        {
            get { return m_modules[index]; }
            set { m_modules[index] = value; }
        }

        public abstract double GetValue(double x, double y, double z);
    }
}
