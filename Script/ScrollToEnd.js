// Scrolls the page to its end, so content that loads on scroll is shown.
window.scrollTo(0, document.documentElement.scrollHeight);
