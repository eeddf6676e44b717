/*
 * Holds a prompt and a ChartSelect.DATA value named allowed, both fixed at construction; the copy
 * constructor duplicates both fields.
 */
using ElraNo.net.obteren.arrow;

namespace ElraNo.net.obteren.arrow.charts
{
    public class ChartTypeSubElement
    {
        private readonly string prompt;
        private readonly ChartSelect.DATA allowed;

        public ChartTypeSubElement(string prompt, ChartSelect.DATA allowed)
        {
            this.prompt = prompt;
            this.allowed = allowed;
        }

        /// <summary>
        /// src is dereferenced, so it must not be null.
        /// </summary>
        public ChartTypeSubElement(ChartTypeSubElement src)
        {
            prompt = src.prompt;
            allowed = src.allowed;
        }

        public string Prompt
        {
            get { return prompt; }
        }

        public ChartSelect.DATA Allowed
        {
            get { return allowed; }
        }
    }
}
