/*
 * Random helpers built on one shared System.Random R. The seeded variants build a fresh
 * System.Random from the seed, so the same seed reproduces the same result. Ranges, plain indices,
 * weighted indices, picks without replacement and in-place shuffles funnel into private overloads
 * that take the generator as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    public static class DRandom
    {
        public static readonly System.Random R = new System.Random();

        [Serializable]
        public class Domain<T>
        {
            public T min;
            public T max;

            public Domain(T min, T max)
            {
                this.min = min;
                this.max = max;
            }
        }

        /// <summary>
        /// NextDouble lies in [0,1), so the result lies in [min, max): min 2, max 6 and a draw of
        /// 0.25 give 3.
        /// </summary>
        public static float Range(float min, float max)
        {
            return (float)R.NextDouble() * (max - min) + min;
        }
        /// <summary>
        /// The upper bound is exclusive: Range(0, 3) yields 0, 1 or 2.
        /// </summary>
        public static int Range(int min, int max)
        {
            return R.Next(min, max);
        }
        /// <summary>
        /// Uses a new generator per call, so one seed always maps to one value.
        /// </summary>
        public static int Range(int min, int max, int seed)
        {
            return new System.Random(seed).Next(min, max);
        }

        public static float Range(Domain<float> domain)
        {
            return Range(domain.min, domain.max);
        }

        public static int Range(Domain<int> domain)
        {
            return Range(domain.min, domain.max);
        }

        public static int Index(int size)
        {
            return R.Next(size);
        }

        public static int Index(int[] probabilities)
        {
            return IndexInternal(probabilities, null, R);
        }

        private static int IndexInternal(int[] probabilities, bool[] chosenObjects, System.Random r)
        {
            return IndexInternal(
                Array.ConvertAll(probabilities, x => (float) x),
                chosenObjects, r);
        }

        public static int Index(float[] probabilities)
        {
            return IndexInternal(probabilities, null, R);
        }

        public static int Index(float[] probabilities, int seed)
        {
            return IndexInternal(probabilities, null, new System.Random(seed));
        }

        public static int Index(float[] probabilities, bool[] chosenObjects)
        {
            return IndexInternal(probabilities, chosenObjects, R);
        }

        /// <param name="r">A regular random method or the seeded version</param>
        private static int IndexInternal(float[] probabilities, bool[] chosenObjects, System.Random r)
        {
            // Returns -1 when there are no weights, when chosenObjects has another length, or when
            // the unchosen weights sum to zero or less.
            if (probabilities.Length == 0
                || chosenObjects != null && probabilities.Length != chosenObjects.Length)
            {
                return -1;
            }

            var unChosenTotal = Enumerable.Where(probabilities, (t, i) => chosenObjects?[i] != true).Sum();
            
            if (unChosenTotal <= 0)
            {
                return -1;
            }

            float tempSum = 0;
            // Cumulative walk: with weights {1, 3} and a pick of 2.5 out of 4, index 0 reaches 1
            // and is passed, while index 1 reaches 4 and is returned. Index 1 therefore wins three
            // times in four.
            float randomPick = (float) (r.NextDouble()) * unChosenTotal;

            for (int i = 0; i < probabilities.Length; i++)
            {
                // Entries already marked chosen are skipped and add nothing to the sum, matching
                // unChosenTotal.
                if (chosenObjects?[i] == true) continue;
                
                tempSum += probabilities[i];
                if (randomPick >= tempSum) continue;
                
                // Marks the pick, so reusing one chosenObjects array draws without replacement
                // until every entry is taken and -1 comes back.
                if(chosenObjects!=null)
                    chosenObjects[i] = true;
                    
                return i;
            }

            // Fallback when no running sum exceeds the pick, such as after float rounding.
            return probabilities.Length - 1;
        }

        /// <summary>
        /// Requires a non-empty array: for length 0, Index returns 0 and the indexer throws.
        /// </summary>
        public static T Random<T>(this T[] array)
        {
            return array[Index(array.Length)];
        }

        public static T Random<T>(this List<T> list)
        {
            return list[Index(list.Count)];
        }

        public static List<T> Randoms<T>(this List<T> list, int count, int seed)
        {
            return Randoms(list, count, new System.Random(seed));
        }

        private static List<T> Randoms<T>(this List<T> list, int count, System.Random r)
        {
            // Returns null when more items are asked for than the list holds.
            if (count > list.Count)
                return null;

            // Draws from a copy and removes each pick, so no position is picked twice and the
            // source list is untouched.
            var tmpList = list.ToList();
            var result = new List<T>();
            for (int i = 0; i < count; i++)
            {
                var index = r.Next(tmpList.Count);
                result.Add(tmpList[index]);
                tmpList.RemoveAt(index);
            }

            return result;
        }

        public static void Shuffle<T>(this T[] array, int seed)
        {
            System.Random r = new System.Random(seed);
            Shuffle(array, r);
        }

        /// <summary>
        /// Fisher-Yates: each pass picks k among the first n slots and swaps it into slot n-1, so a
        /// slot is fixed per pass and k may equal that slot.
        /// </summary>
        private static void Shuffle<T>(this T[] array, System.Random r)
        {
            int n = array.Length;
            while (n > 1)
            {
                int k = r.Next(n);
                --n;
                array.Swap(k, n);
            }
        }

        public static void Shuffle<T>(this List<T> list)
        {
            Shuffle(list, R);
        }

        public static void Shuffle<T>(this List<T> list, int seed)
        {
            System.Random r = new System.Random(seed);
            Shuffle(list, r);
        }

        private static void Shuffle<T>(this List<T> list, System.Random r)
        {
            int n = list.Count;
            while (n > 1)
            {
                int k = r.Next(n);
                --n;
                list.Swap(k, n);
            }
        }
    }
}
