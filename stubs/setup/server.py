# Stand-in for the product's own setup server, which is not rebuilt here: says what it is and exits 0.
print("setup server stand-in: nothing to set up")
