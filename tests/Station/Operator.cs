using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;

namespace GARDENOR.TelriTro.Tests.Station
{
    /// <summary>
    /// 键入的输入: 测试一行一行地键入 (命令或回答), End 之后读到 null; 读到 null 时 (之前的行都已处理) Read 放行
    /// </summary>
    internal sealed class TypedInput : TextReader
    {
        /// <summary>
        /// TryTake with an infinite timeout returns false only after CompleteAdding has been called
        /// and every queued line has been taken.
        /// </summary>
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        public readonly ManualResetEvent Read = new ManualResetEvent(false);

        public void Type(params string[] typed)
        {
            foreach (string line in typed)
                lines.Add(line);
        }

        public void End()
        {
            lines.CompleteAdding();
        }

        public override string ReadLine()
        {
            if (lines.TryTake(out string line, Timeout.Infinite))
                return line;
            // Read is set only when the reader has reached the end, so a waiting test knows that
            // every typed line was read first.
            Read.Set();
            return null;
        }
    }

    /// <summary>
    /// 操作员看的输出: 每出现一个提示 (retry or cancel?), 在 Input 上键入下一个回答 (answers 的一行); 回答用完时 (没有回答时一开始就) 结束输入
    /// </summary>
    internal sealed class Operator : StringWriter
    {
        public readonly TypedInput Input = new TypedInput();
        private readonly ConcurrentQueue<string> answers;

        public Operator(string answers = "")
        {
            // The answers are split on '\n' and empty pieces dropped: "r\nc\n" gives r and then c.
            // With no answers the input ends at once.
            this.answers = new ConcurrentQueue<string>(answers.Split('\n').Where(a => a.Length > 0));
            if (this.answers.IsEmpty)
                Input.End();
        }

        public override void Write(string value)
        {
            base.Write(value);
            // Only text starting with "retry or cancel?" consumes an answer. All other text is
            // just recorded.
            if (value == null || !value.StartsWith("retry or cancel?"))
                return;
            if (answers.TryDequeue(out string answer))
                Input.Type(answer);
            else
                Input.End();
        }
    }
}
