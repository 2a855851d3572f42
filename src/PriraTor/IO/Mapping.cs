/*
 * Holds a mutable pair that links a source value to a target value of independent types.
 */
namespace PriraTor.IO
{
    public class Mapping<T1, T2>
    {
        public Mapping(T1 source, T2 target)
        {
            Source = source;
            Target = target;
        }

        public T1 Source { get; set; }

        public T2 Target { get; set; }
    }
}
