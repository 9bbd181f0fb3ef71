// Posts a form to a JSON action (the clicked button's formaction, else the form's) and shows
// the answer's message, if any; then `next` gets the answer, or the page reloads. A page that comes
// back instead of JSON is shown as it is.
function send(form, next) {
    const button = window.event && (event.submitter || event.target);
    fetch((button && button.getAttribute('formaction')) || form.action, { method: 'POST', body: new URLSearchParams(new FormData(form)) })
        .then(r => (r.headers.get('content-type') || '').includes('json')
            ? r.json().then(j => {
                const text = j.message || j.msg || j.telNo;
                if (text) alert(text);
                next ? next(j) : location.reload();
            })
            : r.text().then(t => { document.open(); document.write(t); document.close(); }));
    return false;
}
