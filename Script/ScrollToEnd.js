// Scrolls the page down step by step to its end. The Stop script button calls StopScript().
var tForBrowserScroll = setInterval(function () {
    window.scrollBy(0, 100);
    if (window.innerHeight + window.scrollY >= document.documentElement.scrollHeight) clearInterval(tForBrowserScroll);
}, 200);
function StopScript() {
    clearInterval(tForBrowserScroll);
}
