using System;

namespace Obvavia.LLII_Server.Util
{
    /// <summary>
    /// The usual shapes of a card command: no argument gets the value, arguments set it or act.
    /// Sets and actions answer "A"; bools are answered "1"/"0"; several values are joined with "~".
    /// </summary>
    public static class Command
    {
        private const string ACK = "A";
        private const string JOIN = "~";

        /// <summary>
        /// The card in <see cref="CommandData.Extra"/>.
        /// </summary>
        /// <exception cref="ArgumentErrorException">E4 (sub code 6): no card of that type</exception>
        public static T GetCard<T>(CommandData data)
        {
            if ((data == null) || !(data.Extra is T))
            {
                throw new ArgumentErrorException("E4") { SubCode = "6" };
            }
            return (T)data.Extra;
        }

        /// <summary>
        /// Several values in one answer.
        /// </summary>
        public static string Volatile(params string[] values)
        {
            return string.Join(JOIN, values);
        }

        public static string Get<TCard, TValue>(CommandData data, Func<TCard, TValue> get)
        {
            if (data.Length != 0)
            {
                return data.InvalidNumArgs();
            }
            return $"{get(GetCard<TCard>(data))}";
        }

        public static string GetBool<TCard>(CommandData data, Func<TCard, bool> get)
        {
            if (data.Length != 0)
            {
                return data.InvalidNumArgs();
            }
            return get(GetCard<TCard>(data)) ? "1" : "0";
        }

        public static string GetSet<TCard, TValue>(CommandData data, Func<TCard, TValue> get, Action<TCard, TValue> set)
        {
            if (data.Length == 0)
            {
                return Get(data, get);
            }
            return Action(data, set);
        }

        public static string GetSetBool<TCard>(CommandData data, Func<TCard, bool> get, Action<TCard, bool> set)
        {
            if (data.Length == 0)
            {
                return GetBool(data, get);
            }
            return Action(data, set);
        }

        /// <summary>
        /// Gets count values joined with "~", or sets them from count arguments.
        /// </summary>
        public static string GetSetMulti<TCard, TValue>(CommandData data, int count, Func<TCard, TValue[]> get, Action<TCard, TValue[]> set)
        {
            if (data.Length == 0)
            {
                return string.Join(JOIN, get(GetCard<TCard>(data)));
            }
            return ActionMulti(data, count, set);
        }

        public static string Action<TCard>(CommandData data, Action<TCard> action)
        {
            if (data.Length != 0)
            {
                return data.InvalidNumArgs();
            }
            action(GetCard<TCard>(data));
            return ACK;
        }

        public static string Action<TCard, TValue>(CommandData data, Action<TCard, TValue> action)
        {
            if (data.Length != 1)
            {
                return data.InvalidNumArgs();
            }
            var card = GetCard<TCard>(data);
            action(card, data.Get<TValue>(0));
            return ACK;
        }

        /// <summary>
        /// Acts with count arguments.
        /// </summary>
        public static string ActionMulti<TCard, TValue>(CommandData data, int count, Action<TCard, TValue[]> action)
        {
            if (data.Length != count)
            {
                return data.InvalidNumArgs();
            }
            var card = GetCard<TCard>(data);
            var values = new TValue[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = data.Get<TValue>(i);
            }
            action(card, values);
            return ACK;
        }
    }
}
